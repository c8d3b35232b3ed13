/*
 * Pickup that spins, arcs up and settles at height 0.5, and drifts toward the player when near.
 * When the player touches it, it plays a sound and a scale punch, then after 0.7 seconds runs the
 * registered callbacks and destroys itself.
 */
using UnityEngine;

public class CollectHandler : MonoBehaviour
{
    public SoundIds CollectedSound;

    private Transform playerTrasform;
    private SimpleCallback collectCallback;
    private bool collected;

    [SerializeField]
    private float verticalForce = 3f;

    public void AddOnCollectCallback(SimpleCallback callback)
    {
        collectCallback += callback;
    }

    private void Awake()
    {
        playerTrasform = LevelController.Instance.player.transform;
    }

    private void Update()
    {
        transform.Rotate(0f, Time.deltaTime * 180f, 0f);
        // verticalForce starts at 3 and drops by 7 per second, so the item rises for about 0.43 s,
        // then falls until the clamp pins y at exactly 0.5 and this branch stops running.
        if (transform.position.y != 0.5f)
        {
            transform.position = new Vector3(transform.position.x, Mathf.Clamp(transform.position.y + verticalForce * Time.deltaTime, 0.5f, 10f), transform.position.z);
            verticalForce -= Time.deltaTime * 7f;
        }
        // 16 is a squared distance, so attraction starts within 4 units and moves the item at 3
        // units per second.
        if ((playerTrasform.position - transform.position).sqrMagnitude <= 16f)
        {
            transform.position += (playerTrasform.position - transform.position).normalized * Time.deltaTime * 3f;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!collected && other.gameObject == LevelController.Instance.player)
        {
            // Set before the delayed collect so later trigger contacts during the 0.7 s delay are
            // ignored.
            collected = true;
            iTween.PunchScale(this.gameObject, new System.Collections.Hashtable { { "amount", transform.localScale * 2f }, { "time", 3 } });
            Invoke("DelayedCollect", 0.7f);
            AudioManager.Instance.playSound(CollectedSound);
        }
    }

    private void DelayedCollect()
    {
        if (collectCallback != null)
        {
            collectCallback();
        }
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
