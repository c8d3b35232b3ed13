/*
 * Makes a pickup spin at a fixed height and, from one second after it starts or is reset, fly
 * toward a player's collider until it is close enough to collect. Collecting records the currency
 * in GameData, plays an optional sound, then disables or destroys the object. Every enabled
 * instance sits in a shared static list, which the static helpers scan to find the nearest pickup
 * to a point or to give nearby pickups a collider to fly toward.
 */
using System.Collections.Generic;

using UnityEngine;

public class CollectibleHandler : MonoBehaviour, IResetable
{
    public int currencyAmount = 1;
    public CoinsSources coinSource = CoinsSources.COINS_UNKNOWN;
    public GameCurrency currencyType = GameCurrency.COINS;

    public SoundIds pickupSoundId = SoundIds.SOUND_NONE;

    private const float MOVE_SPEED = 15f;
    private float _collectDistance;
    private Collider _attractedCollider = null;
    private float _activeAttractTime;

    [HideInInspector]
    public bool DestroyInstedOfDisabling = false;

    /// <summary>
    /// Holds only enabled instances: OnEnable adds and OnDisable removes, so a collected pickup
    /// leaves the list once disabled or destroyed.
    /// </summary>
    static private List<CollectibleHandler> collectibles = new List<CollectibleHandler>();

    void Start()
    {
        // Update ignores players until this time passes; reset sets it the same way.
        _activeAttractTime = Time.time + 1f;
        transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        // Larger pickups are collected from farther away: scale 2 gives 0.3 * 2 + 1 = 1.6 units.
        _collectDistance = 0.3f * transform.localScale.x + 1f;
    }

    void Update()
    {
        // Any vertical movement from the attraction step is undone on the next frame.
        if (transform.position.y != 0.5f)
        {
            transform.position = new Vector3(transform.position.x, 0.5f, transform.position.z);
        }
        transform.Rotate(0f, Time.deltaTime * 180f, 0f);

        if (_attractedCollider == null) 
        {
            if (Time.time > _activeAttractTime)
            {
                // Each pass overwrites the field, so the collider kept is the one for the last
                // player in the list, or null if that player has none.
                List<GameObject> pcs = LevelController.Instance.getPlayers();
                for (int i = 0; i < pcs.Count; i++)
                {
                    _attractedCollider = getAttractedCollider(pcs[i]);
                }
            }
        }

        if (_attractedCollider)
        {
            // Moves at 15 units per second toward the collider's bounds centre, while the check
            // below measures to its transform position.
            transform.position += (_attractedCollider.bounds.center - transform.position).normalized * Time.deltaTime * MOVE_SPEED;
            // Squared distances avoid a square root; with the 1.6 example the pickup is collected
            // under 2.56.
            if ((transform.position - _attractedCollider.transform.position).sqrMagnitude < _collectDistance * _collectDistance)
            {
                collect();
            }
        }
    }

    private void collect() 
    {
        GameData.Instance.recordCollectible(currencyType, currencyAmount, coinSource);
        if (pickupSoundId != SoundIds.SOUND_NONE) {
            AudioManager.Instance.playSound(pickupSoundId);
        }
        
        string flyingLabelString = "COINS_DROP";
        Color color = new Color(1f, 0.93f, 0);
        if (currencyType == GameCurrency.GEMS) {
            flyingLabelString = "GEMS";
            color = new Color(0.08f, 0.82f, 0.18f);
        }

        if (DestroyInstedOfDisabling)
        {
            Destroy(gameObject);
            return;
        }

        gameObject.SetActive(false);
    }

    public void SetAttractedCollider(Collider targetCollider)
    {
        _attractedCollider = targetCollider;
    }

    private Collider getAttractedCollider(GameObject potentialAttractor) 
    {
        Collider potentialAttractorCollider = potentialAttractor.GetComponent<Collider>();

        if (potentialAttractorCollider != null)
        {
            return potentialAttractorCollider;
        }
        return null;
    }

    public bool IsCurrentlyAttracted()
    {
        return _attractedCollider != null;
    }

    /// <summary>
    /// Returns the pickup with the smallest squared distance that is also strictly within
    /// maxDistance (maxDistance 2 means under 4), or null when the list is empty or nothing is in
    /// range.
    /// </summary>
    public static CollectibleHandler GetCollectibleCloseToLocation(Vector3 position, float maxDistance) 
    {
        float closestSquaredDistance = float.MaxValue;
        CollectibleHandler result = null;
        for (int i = 0; i < collectibles.Count; i++) 
        {
            float distance = Vector3.SqrMagnitude(position - collectibles[i].transform.position);
            if (distance < closestSquaredDistance && distance < maxDistance * maxDistance) 
            {
                closestSquaredDistance = distance;
                result = collectibles[i];
            }
        }
        return result;
    }
    
    /// <summary>
    /// Gives each unattracted pickup within 3 units (9 squared) of targetObject, measured flat on
    /// the XZ plane, the target's collider to fly toward.
    /// </summary>
    public static bool CollectCollectiblesCloseToObject(GameObject targetObject) 
    {
        bool foundCollectibles = false;
        for(int i = 0; i < collectibles.Count; i++) 
        {   
            if (! collectibles[i].IsCurrentlyAttracted()) 
            {
                Vector3 collectiblePosition = collectibles[i].transform.position;
                Vector3 targetObjectposition = targetObject.transform.position;
                collectiblePosition.y = 0;
                targetObjectposition.y = 0;
                float sqrDistance = (collectiblePosition - targetObjectposition).sqrMagnitude;
                if (sqrDistance < 9f)
                {
                    collectibles[i].SetAttractedCollider(targetObject.GetComponent<Collider>());
                }
                foundCollectibles = true;
            }
        }
        return foundCollectibles;
    }

    private void OnEnable()
    {
        collectibles.Add(this);
    }

    private void OnDisable()
    {
        collectibles.Remove(this);
    }

    /// <summary>
    /// Clears the target and restarts the one-second delay; the collect distance from Start is not
    /// recomputed.
    /// </summary>
    public void reset()
    {
        _attractedCollider = null;
        _activeAttractTime = Time.time + 1f;
        transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
    }
}
