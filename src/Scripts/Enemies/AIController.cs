/*
 * Runs a scoring loop over every AIAction component on the object. At fixed intervals it scores
 * all actions, keeps the highest positive scorer and executes it again and again, stopping the
 * previous action when a different one takes over. Nothing is scored until the animator has left
 * its spawn state, and the nav mesh agent stays stopped until then. Actions and the attack handler
 * steer the unit through SetDestination, DisableMovement and EnableMovement, and HandleAnimation
 * feeds the agent's speed into the walk animation.
 */
using UnityEngine;
using UnityEngine.AI;

public class AIController : MonoBehaviour, IResetable
{
    public float evaluateActionsDelay = 0.25f;
    public float executeActionDelay = 0.25f;

    public float moveAnimationSpeed = 1f;

    private AIAction[] _actions;

    private float _evaluateActionsTime;
    private float _executeActionTime;

    private AIAction _bestAction;
    private AIAction _lastExecutedAction;

    private NavMeshAgent _navMeshAgent;
    private Animator _animator;

    private bool _spawned;

    public void reset()
    {
        _evaluateActionsTime = Time.time;
        _executeActionTime = Time.time;

        _bestAction = null;
        _lastExecutedAction = null;

        _spawned = false;

        _animator.SetBool("PlayerInRange", false);
        _animator.SetFloat("Forward", 0f);
        _animator.ResetTrigger("Attack");

        // Moves the agent to the current transform position without walking there.
        _navMeshAgent.Warp(transform.position);
    }

    public void SetDestination(Vector3 destination)
    {
        // Skipping an unchanged destination avoids recomputing the path on every execute tick.
        if (destination == _navMeshAgent.destination)
        {
            return;
        }

        _navMeshAgent.SetDestination(destination);
    }

    public void DisableMovement()
    {
        _animator.SetFloat("Forward", 0f);
        _navMeshAgent.isStopped = true;
    }

    public void EnableMovement()
    {
        _navMeshAgent.isStopped = false;
    }

    public bool HasReachedDestination()
    {
        float distance = (_navMeshAgent.destination - transform.position).sqrMagnitude;
        // Squared 3D distance is compared to the stopping distance, so height differences count.
        return distance <= _navMeshAgent.stoppingDistance * _navMeshAgent.stoppingDistance;
    }

    private void Awake()
    {
        _actions = GetComponents<AIAction>();

        _navMeshAgent = GetComponent<NavMeshAgent>();
        _animator = GetComponentInChildren<Animator>();
    }

    private void Start()
    {
        reset();
    }

    private void Update()
    {
        if (_spawned)
        {
            EvaluateActions();
            ExecuteBestAction();
        }

        HandleAnimation();
    }

    private void EvaluateActions()
    {
        if (Time.time >= _evaluateActionsTime)
        {
            _evaluateActionsTime = Time.time + evaluateActionsDelay;

            _bestAction = null;
            float bestScore = 0f;

            for (int i = 0; i < _actions.Length; i++)
            {
                float score = _actions[i].EvaluateAction();
                // Only positive scores count, and >= lets the later component win a tie.
                if (score > 0f && score >= bestScore)
                {
                    bestScore = score;
                    _bestAction = _actions[i];
                }
            }

            // A newly chosen action runs at once instead of waiting out the execute delay.
            if (_bestAction != null && _bestAction != _lastExecutedAction)
            {
                _executeActionTime = Time.time;
            }
        }
    }

    private void ExecuteBestAction()
    {
        if (_bestAction != null && Time.time >= _executeActionTime)
        {
            // The same action runs again every executeActionDelay, so each ExecuteAction must
            // tolerate repeated calls.
            _executeActionTime = Time.time + executeActionDelay;

            if (_lastExecutedAction && _lastExecutedAction != _bestAction)
            {
                _lastExecutedAction.StopAction();
            }
            _bestAction.ExecuteAction();
            _lastExecutedAction = _bestAction;
        }
    }

    private void HandleAnimation()
    {
        if (!_spawned)
        {
            // Only layer 0 is checked; once it leaves the state named spawn, _spawned stays true
            // until reset.
            _spawned = !_animator.GetCurrentAnimatorStateInfo(0).IsName("spawn");
            _navMeshAgent.isStopped = !_spawned;
        }
        else if (!_navMeshAgent.isStopped && _navMeshAgent.speed != 0f)
        {
            // The walk blend is the fraction of top speed: velocity 1.5 at speed 3 gives 0.5,
            // which is then multiplied by moveAnimationSpeed.
            float animationCoeff = _navMeshAgent.velocity.magnitude / _navMeshAgent.speed;
            _animator.SetFloat("Forward", animationCoeff * moveAnimationSpeed);
        }
    }
}
