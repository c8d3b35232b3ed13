using UnityEngine;

/// <summary>
/// Follows LinearMovementHandler's straight motion but turns toward the target by at most
/// AngularSpeed degrees per second, and only while the target stays inside MaxHomingAngle of the
/// current heading.
/// </summary>
public class HomingMovementHandler : LinearMovementHandler
{
    /// <summary>
    /// True will make the component to be destroyed on the end of the movement
    /// </summary>
    [Tooltip("True will make the component to be destroyed on the end of the movement")]
    public bool DestroyScriptOnEnd;

    public System.Action OnDestroyScriptOnEndAction;

    public float AngularSpeed = 45f; // in degrees 
    public float MaxHomingAngle = 60f; // in degrees

    protected override void FixedUpdate()
    {
        Move();
    }

    void Move()
    {
        // Align direction towards to target
        if (_targetCollider)
        {
            var forwardDirection = _direction;
            var directionToTarget = (_targetCollider.bounds.center - transform.position).normalized;

            // Inside FixedUpdate, Time.deltaTime equals the fixed step. For example, 45 degrees at
            // a 0.02 s step gives about 0.0157 rad of turn per step.
            float angularSpeedRad = AngularSpeed * Mathf.Deg2Rad * Time.deltaTime;
            float angleBetween = Vector3.Angle(forwardDirection, directionToTarget);
            // Once the target falls outside this cone, the projectile keeps its last heading and
            // never turns back.
            if (angleBetween < MaxHomingAngle)
            {
                // The step size is equal to angular speed times frame time.
                var newDirection = Vector3.RotateTowards(forwardDirection, directionToTarget, angularSpeedRad, 0.0f);
                _direction = newDirection.normalized;
            }
        }

        // Move
        var newPosition = transform.position + _direction * Time.deltaTime * speed;

        if (_targetCollider)
        {
            // If this step would carry past the target centre, land exactly on it instead.
            if ((transform.position - newPosition).sqrMagnitude > (transform.position - _targetCollider.bounds.center).sqrMagnitude)
            {
                newPosition = _targetCollider.bounds.center;
            }
        }

        // Look at target
        transform.LookAt(newPosition);

        // Set position
        transform.position = newPosition;
    }
    
    private void OnDisable()
    {
        // Only this component is removed and the GameObject stays. The callback runs before
        // removal.
        if (DestroyScriptOnEnd)
        {
            OnDestroyScriptOnEndAction?.Invoke();
            Destroy(this);
        }
    }
}
