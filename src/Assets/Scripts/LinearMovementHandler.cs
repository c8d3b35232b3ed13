/*
 * A bullet mover that travels in a straight line at speed each fixed step. With a collider target
 * it re-aims at the collider's center every step and snaps onto that center instead of
 * overshooting. With only a point, or a target whose lock was dropped, it keeps the direction
 * computed when the target was set. The other overrides report direction, travel time and arrival
 * from whichever of target or movementVector is set, with the GameObject taking precedence.
 */
using UnityEngine;

public class LinearMovementHandler : MovementHandler{

    /// <summary>
    /// If true, even if setTarget() is called with a GameObject only the direction will be saved
    /// </summary>
    [Tooltip("If true, even if setTarget() is called with a GameObject only the direction will be saved")]
    public bool preventTargetLock = false;
    public GameObject target;
    /// <summary>
    /// A nonzero value replaces the height of the aimed point, but only for targets that have a
    /// collider. Zero means no override.
    /// </summary>
    public float targetPositionY = 0;

    protected Collider _targetCollider;
    protected Vector3 _direction;

    public bool lookAtTarget = true;
    private void Start()
    {
        if(target)
        {
            setTarget(target);
        }

        bh = gameObject.GetComponent<BulletHandler>();
    }

    public override Vector3 getDirectionVector()
    {
        if (_targetCollider != null)
        {
            return (_targetCollider.bounds.center - transform.position).normalized;
        }
        else if (movementVector != null)
        {
            return (movementVector.Value - transform.position).normalized;
        }
        return Vector3.zero;
    }

    public override float getTimeToTarget()
    {
        if (target == null && movementVector == null)
        {
            return 0f;
        }
        else if (target != null)
        {
            return (target.transform.position - transform.position).magnitude / speed;
        }
        return (movementVector.Value - transform.position).magnitude / speed;
    }

    protected virtual void FixedUpdate()
    {
        move();
    }

    void move()
    {
        //Align direction towards to target
        if(_targetCollider)
        {
            // Re-aiming every step makes the bullet follow a moving collider.
            _direction = (_targetCollider.bounds.center - transform.position).normalized;
        }
        //If it has no target, it's probably a player bullet and the skils have been considered, so it must be locked to the 'ground' 
        else if (bh != null && bh.type == HealthType.TYPE_FRIENDLY)
        {
            // Friendly bullets without a collider target have their vertical direction removed,
            // keeping them on a level path.
            _direction.y = 0f;
        }

        //Appy movement to transform
        var newPosition = transform.position + _direction * Time.fixedDeltaTime * speed;
	
        if(_targetCollider)
        {
            // If the step would pass the target's center, the bullet lands on the center. For
            // example, at speed 10 with a 0.02 s step it moves 0.2, so a target 0.15 away is
            // reached this step.
            if ((transform.position - newPosition).sqrMagnitude > (transform.position - _targetCollider.bounds.center).sqrMagnitude)
            {
                newPosition = _targetCollider.bounds.center;
            }
        }

        if(lookAtTarget) transform.LookAt(newPosition);
        transform.position = newPosition;
    }

    public override void setTarget(GameObject target)
    {
        this.target = target;
        if(target == null)
        {
            _targetCollider = null;
            return;
        }

        var targetVector = target.transform.position;
        if (target.GetComponent<Collider>() != null)
        {
            _targetCollider = target.GetComponent<Collider>();
            targetVector = _targetCollider.bounds.center;
            // The y override is applied to the point used for the initial direction.
            if(targetPositionY != 0)
            {
                targetVector.y = targetPositionY;
            }
        }
        
        setTarget(targetVector);

        // With preventTargetLock, the target and collider are cleared after the direction is set,
        // so the bullet flies straight. hasTarget still returns true through movementVector.
        if (preventTargetLock)
        {
            this.target = null;
            _targetCollider = null;
        }
    }

    public override void setTarget(Vector3 target)
    {
        movementVector = target;
        _direction = (movementVector.Value - transform.position).normalized;
    }

    public override bool hasTarget()
    {
        if(target || movementVector != null)
        {
            return true;
        }
        return false;
    }

    public override bool hasReachedTarget()
    {
        if (target)
        {
            // Arrival is measured to the target's transform position within 0.1 units, not to its
            // collider center.
            return Vector3.Distance(transform.position, target.transform.position) < 0.1f;
        }
        else if (movementVector != null)
        {
            return Vector3.Distance(transform.position, movementVector.Value) < 0.1f;
        }

        return false;
    }

    private BulletHandler bh;
}
