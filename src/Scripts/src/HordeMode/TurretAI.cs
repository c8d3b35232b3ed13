using UnityEngine;

public class TurretAI : MonoBehaviour
{
    private AttackHandler _attackHandler;
    private float _lastTargetCheckStamp;

    private void Start()
    {
        _attackHandler = GetComponent<AttackHandler>();
    }

    // keeps the turret aimed at the closest enemy in range: looks for one twice a second while it has none in range
    private void Update()
    {
        if ((_attackHandler.getTarget() == null || !_attackHandler.isInAttackRange()) && Time.time - _lastTargetCheckStamp > 0.5f)
        {
            _lastTargetCheckStamp = Time.time;
            _attackHandler.setClosestTarget();
        }
    }
}
