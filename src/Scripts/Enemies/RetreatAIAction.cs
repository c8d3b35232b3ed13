/*
 * Scores a retreat whenever an opposing unit comes within retreatCheckDistance, then walks the
 * unit about retreatDistance away along a reachable path. EvaluateAction picks the direction and
 * keeps returning 1 while a retreat is under way. ExecuteAction searches for a destination once,
 * clears the attack target and drives the controller there. delayBetweenRetreats spaces retreats
 * apart, counted from each search.
 */
using System.Collections.Generic;
using UnityEngine;

public class RetreatAIAction : AIAction
{
    public System.Action<bool> PlayerInRangeSetAction;

    [Tooltip("attempts to move away from the enemies if they come closer than this")]
    public float retreatCheckDistance = 5f;

    [Tooltip("determines how far it should retreat")]
    public float retreatDistance = 9f;

    public float delayBetweenRetreats = 4f;

    private HealthType _enemyHealthType;

    private Vector3? _retreatDestination;

    private Vector3 _retreatDirection;

    private float _lastRetreatTime;

    private Vector3? FindRetreatDestination(Vector3 retreatDirection)
    {
        for (float angle = 0; angle < 180f; angle += 30f)
        {
            // Zero is tried once; every other angle is tried on both sides, because the sign is
            // flipped twice before the loop adds 30.
            int iterations = angle == 0 ? 1 : 2;
            for (int i = 0; i < iterations; i++)
            {
                // Candidates come in the order 0, 30, -30, 60, -60 and so on up to 150 and -150
                // degrees, eleven in all, each retreatDistance from the unit.
                Vector3 newDestination = transform.position + Quaternion.Euler(0f, angle, 0f) * retreatDirection * retreatDistance;
                UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
                _navMeshAgent.CalculatePath(newDestination, path);
                if (path.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
                {
                    return newDestination;
                }
                angle *= -1f;
            }
        }

        return null;
    }

    public override float EvaluateAction()
    {
        // An unfinished retreat keeps the top score, so it is not interrupted.
        if (_retreatDestination != null && !_aiController.HasReachedDestination())
        {
            return 1f;
        }

        if (Time.time < _lastRetreatTime + delayBetweenRetreats)
        {
            return 0f;
        }

        List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(transform.position, retreatCheckDistance);
        for (int i = 0; i < objectsInArea.Count; i++)
        {
            if (objectsInArea[i].healthHandler.type == _enemyHealthType)
            {
                float distance = (objectsInArea[i].obj.transform.position - transform.position).sqrMagnitude;
                // Only enemies whose 3D distance is below retreatCheckDistance trigger a retreat.
                if (distance < retreatCheckDistance * retreatCheckDistance)
                {
                    _retreatDestination = null;
                    // Half the time the unit flees backward from its own facing; otherwise it
                    // moves the way the enemy faces.
                    _retreatDirection = Random.Range(0f, 1f) < 0.5f ? -transform.forward : objectsInArea[i].obj.transform.forward;
                    return 1f;
                }
            }
        }

        return 0f;
    }

    public override void ExecuteAction()
    {
        _attackHandler.SetTarget(null);
        _animator.SetBool("PlayerInRange", true);
        if (PlayerInRangeSetAction != null)
        {
            PlayerInRangeSetAction(true);
        }

        if (_retreatDestination == null)
        {
            Vector3? newDestination = FindRetreatDestination(_retreatDirection);
            // The cooldown starts with the search, even when no destination is found.
            _lastRetreatTime = Time.time;
            if (newDestination != null)
            {
                UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
                _navMeshAgent.CalculatePath(newDestination.Value, path);
                if (path.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
                {
                    _retreatDestination = newDestination;
                }
            }
        }

        if (_retreatDestination != null)
        {
            _aiController.SetDestination(_retreatDestination.Value);

            if (_aiController.HasReachedDestination())
            {
                // Clearing the destination on arrival lets EvaluateAction move on to the cooldown
                // and enemy checks.
                _retreatDestination = null;
            }
        }
    }

    public override void StopAction()
    {
        // Clearing here keeps a later evaluation from resuming a retreat that another action
        // replaced.
        _retreatDestination = null;
    }

    protected override void InitAction()
    {
        HealthHandler ownHealthHandler = GetComponent<HealthHandler>();
        // Hostile units flee friendly ones; units of any other type flee hostile ones.
        _enemyHealthType = ownHealthHandler.type == HealthType.TYPE_HOSTILE ? HealthType.TYPE_FRIENDLY : HealthType.TYPE_HOSTILE;
    }

    private void OnEnable()
    {
        _retreatDestination = null;
        // No retreat is scored during the first delayBetweenRetreats seconds after enabling.
        _lastRetreatTime = Time.time;
    }
}
