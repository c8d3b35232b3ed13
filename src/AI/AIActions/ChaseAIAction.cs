/*
 * Drives an enemy toward a target so it can get within attack range. On each evaluation the
 * current target is dropped if it is inactive, dead or has a negative default priority. Every half
 * second the code then either drops a target that has gone beyond chaseMaxDistance or searches
 * ahead for a new one. When it finds one, nearby idle enemies get the same target. Being hit also
 * sets the attacker as the target through the HealthHandler callback registered in OnEnable.
 * ExecuteAction then steers the AIController toward the target, and StopAction halts it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

// Makes enemy find and follow target to get inside attack range
public class ChaseAIAction: AIAction
{
    private GameObject _chaseTarget;
    private HealthHandler _chaseTargetHealthHandler;
    /// <summary>
    /// Cached together with _chaseTargetHealthHandler by SetTarget, so the validity checks in
    /// EvaluateAction need no GetComponent calls.
    /// </summary>
    private AttackTarget attackTarget;
    // Enemy will search for targets in this range around himself
    public float chaseSearchDistance = 12.5f;
    // Enemy will stop following target, if he's too far away from it
    public float chaseMaxDistance = 25.0f;
    /// <summary>
    /// Radius within which the enemy stops moving instead of stepping onto the target.
    /// </summary>
    public float distanceFromTargetToReach = 1.0f;

    private float _nextTargetCheckTime;
    private float _alertOthersNextTime;

    public Action<bool> PlayerInRangeSetAction;

    public override float EvaluateAction()
    {
        // Check if current chase target is still valid
        if (_chaseTarget != null)
        {
            if (!_chaseTarget.activeSelf ||
                (_chaseTargetHealthHandler && _chaseTargetHealthHandler.isDead()) ||
                (attackTarget && attackTarget.defaultPriority < 0))
            {
                SetTarget(null);
            }
        }

        if (Time.time >= _nextTargetCheckTime)
        {
            _nextTargetCheckTime = (Time.time + 0.5f);

            if (_chaseTarget != null)
            {
                float sqrDistanceToTarget = (_chaseTarget.transform.position - transform.position).sqrMagnitude;
                // Compares squared lengths to avoid a square root. At the default of 25 the target
                // is dropped once its squared distance reaches 625.
                if (sqrDistanceToTarget >= chaseMaxDistance * chaseMaxDistance)
                    SetTarget(null);
            }
            else
            {
                // Searches within chaseSearchDistance, passing the enemy's forward direction and
                // 90f along with the other arguments.
                GameObject newChaseTarget = LevelInfo.Instance.findClosestPriorityAdjusted(transform.position, true,
                    HealthType.TYPE_FRIENDLY,
                    chaseSearchDistance, transform.forward, 90f);

                SetTarget(newChaseTarget);

                // Recruits idle enemies within half the search radius, 6.25 units at the default.
                if (newChaseTarget != null)
                    AlertOthers(newChaseTarget, chaseSearchDistance * 0.5f);
            }
        }

        if(_chaseTarget == null)
            return 0f;

        // This is lower than AttackAIAction's 0.95, so once an attack is possible it takes over
        // from chasing.
        return 0.5f;
    }

    public override void ExecuteAction()
    {
        // Assumes _chaseTarget is set, which holds because EvaluateAction returned 0 without one.
        _animator.SetBool("PlayerInRange", true);
        
        PlayerInRangeSetAction?.Invoke(true);

        float sqrDistanceToTarget = (_chaseTarget.transform.position - transform.position).sqrMagnitude;
        // Inside the reach radius the destination becomes the enemy's own position, which stops it
        // in place.
        if (sqrDistanceToTarget > distanceFromTargetToReach * distanceFromTargetToReach)
            _aiController.SetDestination(_chaseTarget.transform.position);
        else
            _aiController.SetDestination(transform.position);
    }

    public override void StopAction()
    {
        _aiController.SetDestination(transform.position);
    }

    public void SetTarget(GameObject target)
    {
        _chaseTarget = target;

        // A destroyed target compares as false through Unity's overloaded null check, so both
        // cached components are cleared.
        if (_chaseTarget)
        {
            _chaseTargetHealthHandler = _chaseTarget.GetComponent<HealthHandler>();
            attackTarget = _chaseTarget.GetComponent<AttackTarget>();
        }
        else
        {
            _chaseTargetHealthHandler = null;
            attackTarget = null;
        }
    }

    public GameObject GetTarget()
    {
        return _chaseTarget;
    }

    private void OnEnable()
    {
        _nextTargetCheckTime = Time.time;
        _alertOthersNextTime = Time.time;
        // Plain assignment replaces any callback already set on this HealthHandler.
        gameObject.GetComponent<HealthHandler>().attackedCallback = WasAttacked;
        SetTarget(null);
    }

    private void AlertOthers(GameObject target, float alertDistance)
    {
        List<ObjectInfo> objectsInArea = LevelInfo.Instance.getObjectsInArea(transform.position, alertDistance);
        foreach (ObjectInfo i in objectsInArea)
        {
            if (i.aiController)
            {
                ChaseAIAction chase = i.obj.GetComponent<ChaseAIAction>();
                // Only enemies without a target are recruited. The caller has already set its own
                // target, so it skips itself.
                if (chase && chase.GetTarget() == null)
                {
                    chase.SetTarget(target);
                }
            }
        }
    }

    private void WasAttacked(GameObject attacker)
    {
        // The attacker always replaces the current target, even a valid one.
        SetTarget(attacker);

        if (Time.time >= _alertOthersNextTime)
        {
            // Alerts are limited to one every 2 seconds and reach 1.5 times the search radius,
            // 18.75 units at the default.
            _alertOthersNextTime = (Time.time + 2.0f);
            AlertOthers(attacker, chaseSearchDistance * 1.5f);
        }
    }
}
