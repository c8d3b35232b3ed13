/*
 * Keeps the boss in its stunned animation state for a random time, with optional stun particles
 * attached, then reports that the action ended. StartAction sets IsStunned, draws StunTime, spawns
 * the particles if none exist, and runs actionCoroutine on LevelController. The coroutine counts
 * fixed 0.1 steps up to StunTime, then clears IsStunned and destroys the particles before
 * callActionEnded. StopAction does the same cleanup without raising the event.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/RhinoStunAction")]
public class RhinoStunAction : BossAction
{
    public float StunTimeMin = 1.0f;
    public float StunTimeMax = 2.0f;
    private float StunTime;

    private float UpdateTime = 0.1f;
    private WaitForSeconds UpdateWaitTime = CoroutineUtils.General.WaitFor100Ms;

    public GameObject StunParticlePrefab;
    private GameObject StunParticles;

    private Animator animator;
    private Coroutine movementCoroutine;
    private TargetChaseHandler targetChaseHandler;
    private GameObject _parent;

    private float ActionTime;

    public RhinoStunAction()
    {
    }

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        _parent = parent;
        animator = parent.GetComponent<Animator>();

        animator.SetBool("IsStunned", true);

        StunTime = UnityEngine.Random.RandomRange(StunTimeMin, StunTimeMax);
        ActionTime = 0.0f;

        // Spawning is skipped while particles from an earlier run still exist, so only one set
        // stays attached.
        if (StunParticles == null && StunParticlePrefab != null)
        {
            StunParticles = GameObject.Instantiate(StunParticlePrefab, parent.transform);
        }
        movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
    {
        while (true)
        {
            // For example, a StunTime of 1.35 ends on the 14th step, after 13 waits of 100 ms.
            ActionTime += UpdateTime;
            if (ActionTime >= StunTime)
            {
                break;
            }

            yield return UpdateWaitTime;
        }

        animator.SetBool("IsStunned", false);
        if (StunParticles != null)
        {
            GameObject.Destroy(StunParticles);
        }
        callActionEnded();
    }

    public override void AnimationEvent(string param)
    {
    }

    public override void StopAction()
    {
        if (movementCoroutine != null)
        {
            animator.SetBool("IsStunned", false);
            LevelController.Instance.StopCoroutine(movementCoroutine);
            if (StunParticles != null)
            {
                GameObject.Destroy(StunParticles);
            }
        }
    }
}
