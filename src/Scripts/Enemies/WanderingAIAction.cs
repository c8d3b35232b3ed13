/*
 * Gives a unit a low-priority idle behaviour: at reduced speed it walks to random reachable points
 * within maxDistanceFromSpawnPosition of where it was first evaluated, pausing between walks. Its
 * constant score of 0.25 lets any action that scores higher take over, and StopAction restores the
 * speed and animation rate it lowers.
 */
using UnityEngine;

public class WanderingAIAction : AIAction
{
    public System.Action<bool> PlayerInRangeSetAction;
    public float maxDistanceFromSpawnPosition = 8f;

    private float _baseNavMeshSpeed;

    private float _findNextDestinationTime;

    private Vector3? _destination;

    private Vector3? _spawnPosition;

    public override float EvaluateAction()
    {
        if (_spawnPosition == null)
        {
            // The spawn point is captured on the first evaluation after each enable, because
            // OnEnable clears it.
            _spawnPosition = transform.position;
        }

        if (_attackHandler.IsAttacking())
        {
            return 0f;
        }

        return 0.25f;
    }

    public override void ExecuteAction()
    {
        _animator.SetBool("PlayerInRange", false);
        if (PlayerInRangeSetAction != null)
        {
            PlayerInRangeSetAction(false);
        }
        _aiController.moveAnimationSpeed = 0.5f;
        // Speed is scaled from the cached base on every call, so repeated executes do not
        // compound: a base of 3.5 gives about 1.16.
        _navMeshAgent.speed = _baseNavMeshSpeed * 0.33f;

        if (_destination != null && _aiController.HasReachedDestination())
        {
            _destination = null;
            // Waits 1 to 2 seconds at each reached spot before choosing the next.
            _findNextDestinationTime = Time.time + Random.Range(1f, 2f);
        }

        if (_destination == null && Time.time >= _findNextDestinationTime)
        {
            Vector3? newDestination = FindWanderingSpot(transform.position, _spawnPosition.Value, maxDistanceFromSpawnPosition);
            if (newDestination != null)
            {
                UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
                _navMeshAgent.CalculatePath(newDestination.Value, path);
                if (path.status == UnityEngine.AI.NavMeshPathStatus.PathComplete)
                {
                    _destination = newDestination;
                    _aiController.SetDestination(_destination.Value);
                }
            }
        }
    }

    public override void StopAction()
    {
        _navMeshAgent.speed = _baseNavMeshSpeed;
        _aiController.moveAnimationSpeed = 1f;
    }

    protected override void InitAction()
    {
        // Cached before any ExecuteAction lowers the speed.
        _baseNavMeshSpeed = _navMeshAgent.speed;
    }

    private void OnEnable()
    {
        // Restores the speed and animation rate on a reused instance.
        StopAction();
        _findNextDestinationTime = Time.time;
        _spawnPosition = null;
        _destination = null;
    }

    private Vector3? FindWanderingSpot(Vector3 origin, Vector3 destination, float maxDistanceFromDestination)
    {
        float distanceToDestinationSqr = (origin - destination).sqrMagnitude;
        if (distanceToDestinationSqr > maxDistanceFromDestination * maxDistanceFromDestination)
        {
            // When the unit is beyond the limit, returns a random point within the radius around
            // the spawn point to bring it back.
            return destination + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * new Vector3(Random.Range(0f, maxDistanceFromDestination), 0f, 0f);
        }

        for (int i = 0; i < 10; i++)
        {
            // Otherwise tries up to 10 random points in a 24 by 24 square around the unit; the
            // first one inside the radius wins, and null leaves the search to the next execute.
            Vector3 randomDestination = transform.position + new Vector3(Random.Range(-12f, 12f), 0f, Random.Range(-12f, 12f));
            if ((randomDestination - destination).sqrMagnitude < maxDistanceFromDestination * maxDistanceFromDestination)
            {
                return randomDestination;
            }
        }

        return null;
    }
}
