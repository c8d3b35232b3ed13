using UnityEngine;

// Allows enemy to attack using attack handler
public class AttackAIAction: AIAction
{
    private float _nextTargetCheckTime;
    private GameObject _attackTarget;

    /// <summary>
    /// Clears any target left from before disabling and lets the first evaluation search right
    /// away.
    /// </summary>
    private void OnEnable()
    {
        _attackHandler.SetTarget(null);
        _nextTargetCheckTime = Time.time;
    }

    public override float EvaluateAction()
    {
        // 999 is above every other score here (0.5 chase, 0.95 attack), so an attack in progress
        // is kept until it ends.
        if (_attackHandler.IsAttacking())
            return 999f; // Will not be interrupted by other actions
        
        _attackTarget = _attackHandler.GetTarget();

        // Searches at most every half second, and only while the handler holds no target.
        if (_attackTarget == null && Time.time >= _nextTargetCheckTime)
        {
            _nextTargetCheckTime = (Time.time + 0.5f);
            _attackTarget = LevelInfo.Instance.findClosestPriorityAdjusted(transform.position, HealthType.TYPE_FRIENDLY);
        }

        if (!_attackHandler.CanMakeAttack() || !_attackHandler.IsInAttackRange(_attackTarget))
            return 0f;

        // Higher than the chase score of 0.5, so attacking wins once a target is in range.
        return 0.95f; // Will intercept actions with priority less than this
    }

    public override void ExecuteAction()
    {
        if(_attackTarget)
            _attackHandler.SetTarget(_attackTarget);
    }
}
