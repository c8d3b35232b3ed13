/*
 * Moves a NavMesh agent toward the level's player using three coroutines. One re-targets the
 * player every 0.2–0.5 s while the agent is not stopped. Another checks every 1–1.5 s whether the
 * player is within 3 units; if so it fires the Attack trigger and halts the agent. A third resumes
 * movement after one second. Update feeds the speed ratio to the animator and turns to face the
 * player when close. restart runs from Start, and after that from each OnEnable.
 */
using UnityEngine;
using System.Collections;

public class DebugNavMeshFollowPlayer : MonoBehaviour
{
    public GameObject target;
    private UnityEngine.Animator animator;
    private UnityEngine.AI.NavMeshAgent navMeshAgent;
    /// <summary>
    /// OnEnable runs before Start, so this flag keeps the first enable from calling restart twice.
    /// </summary>
    private bool startCalled = false;

    void Awake()
    {
        this.target = LevelController.Instance.player;
        this.navMeshAgent = this.GetComponent<UnityEngine.AI.NavMeshAgent>();
        this.animator = this.GetComponentInChildren<UnityEngine.Animator>();
        this.navMeshAgent.speed = UnityEngine.Random.Range(5f, 8f);
    }

    // Use this for initialization
    void Start()
    {
        startCalled = true;
        restart();
    }

    void OnEnable()
    {
        if (startCalled)
        {
            restart();
        }
    }

    private void restart()
    {
        animator.SetBool("PlayerInRange", true);
        animator.ResetTrigger("Attack");
        this.StartCoroutine(navnav());
        this.StartCoroutine(attack());
        this.StartCoroutine(resumeRunning(1f));
        // Warp snaps the agent onto its current transform. The agent then stays stopped until the
        // resumeRunning started above clears isStopped one second later.
        this.navMeshAgent.Warp(transform.position);
        navMeshAgent.isStopped = true;
    }

    private void Update()
    {
        // Forward is the actual speed over the configured speed, e.g. a velocity of 3 with speed 6
        // gives 0.5.
        float velx = navMeshAgent.velocity.magnitude / navMeshAgent.speed;
        animator.SetFloat("Forward", velx);

        if ((LevelController.Instance.player.transform.position - transform.position).magnitude < 3)
        {
            transform.LookAt(LevelController.Instance.player.transform);
        }
    }

    private IEnumerator navnav()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 0.5f));
            if (target && !navMeshAgent.isStopped)
            {
                navMeshAgent.SetDestination(target.transform.position);
            }
        }
    }

    private IEnumerator attack()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1, 1.5f));
            var dist = (LevelController.Instance.player.transform.position - this.transform.position).magnitude;
            if (dist < 3)
            {
                animator.SetTrigger("Attack");
                // Each attack halts the agent and schedules its own resume one second later, so
                // the zombie stands still while the attack animation plays.
                this.navMeshAgent.isStopped = true;
                this.StartCoroutine(resumeRunning(1f));
            }
        }
    }

    private IEnumerator resumeRunning(float delay)
    {
        yield return new WaitForSeconds(delay);
        this.navMeshAgent.isStopped = false;
    }
}
