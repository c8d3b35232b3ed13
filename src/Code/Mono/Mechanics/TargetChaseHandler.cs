/*
 * Steers a unit toward a chased GameObject or a fixed point, moving it directly by its transform
 * or Rigidbody rather than through a character controller. Update first drops deactivated targets,
 * applies defend mode, and trims the waypoint list in _path. It then takes a heading from
 * getMovementVector, turns toward it and steps forward at speed. getMovementVector can pick a
 * flanking point with a clear view of the target, then sphere-casts ahead to steer around
 * blockers. The inherited movementVector (a point) and _movementTarget (an object) exclude each
 * other: each setTarget overload clears the other one and also clears _path.
 */
using System.Collections.Generic;
using UnityEngine;

#region

#endregion

public class TargetChaseHandler : MovementHandler
{
    [Tooltip(
        "If time to reach target is lower than this no compensation is used. Used to prevent the compensation vector turning away from player if player is moving directly towards the enemy. Use a high value to disable compensation altogether.")]
    public float timeCompensationLimit;

    [Tooltip(
        "What is the maximum time used to compensate for movement. This value should be based on target speed. A very slow target can compensate more while a very fast target will very easily start moving parallel to the target.")]
    public float maxTimeCompensation;

    [Tooltip("How much can we turn in a second")]
    public float maxAngleDelta;

    [Tooltip("This can be used to prevent animation stuttering if the target moves slower than the follower.")]
    public float minMovementTime; // if we move without reason, what's the minimum time we're guesting to do this

    [Tooltip("If != -1, attemps to reach this distance from the target")]
    public float maxDistance = -1;

    [Tooltip("If != -1, attempts to move away from the target if it gets closer than this")]
    public float minDistance = -1;

    [Tooltip("If true, we'll attempt to get to a position where we can see our target instead of just distance. Only for enemies!")]
    public bool requireLineOfSight;

    private GameObject _movementTarget;
    private Collider _targetCollider;
    private Collider _collider;
    private Rigidbody _rigidBody;
    private float _lookStamp;
    /// <summary>
    /// Cached unit heading on the ground plane. getDirectionVector returns it, so any handler
    /// predicting this unit's motion uses it.
    /// </summary>
    private Vector3 _localMovement;
    private float _sphereCastThickness;
    private float _sphereCastLength;
    private bool _avoidingCollision;
    private HealthType _typeToTarget;
    private AttackHandler _attackHandler;

    // pathfinding
    private List<Vector3> _path;
    private float _pathCheckTimestamp;
    /// <summary>
    /// A value of -1 marks the unit as idle. During the minMovementTime after this stamp the unit
    /// keeps moving and hasReachedTarget stays false.
    /// </summary>
    private float _movementStartStamp;

    private float _losCheckStamp;
    private int _losCheckMask;

    private MovementHandler _targetMovementHandler;

    private GameObject _defendObject;
    private Vector3? _defendPosition;

    private void Awake()
    {
        _collider = GetComponent<Collider>();
        _rigidBody = GetComponent<Rigidbody>();
        // Example: a collider 2 units wide gives a cast radius of 0.5 and a cast length of 1 + 1 =
        // 2.
        _sphereCastThickness = _collider == null ? 1.0f : _collider.bounds.size.x / 4;
        _sphereCastLength = _collider == null ? 1.0f : _collider.bounds.extents.x + 1f;
        _lookStamp = 0.0f;
        var health = GetComponent<HealthHandler>();
        if (health && health.type == HealthType.TYPE_HOSTILE)
        {
            _typeToTarget = HealthType.TYPE_FRIENDLY;
        }
        else
        {
            _typeToTarget = HealthType.TYPE_NONE;
        }

        _attackHandler = GetComponent<AttackHandler>();
        _losCheckMask = 1 << LayerMask.NameToLayer("Enemy");
        _losCheckMask |= 1 << 4; // water layer
        // After the inversion, line-of-sight casts hit every layer except Enemy and layer 4, so
        // they pass through other enemies.
        _losCheckMask = ~(_losCheckMask);
    }

    public override Vector3 getDirectionVector()
    {
        return _localMovement;
    }

    public override float getTimeToTarget()
    {
        if (_movementTarget == null)
            return -1;
        // Example: 6 units away at speed 3 gives 2 seconds. This returns -1 when only a point
        // target is set.
        return (_movementTarget.transform.position - this.transform.position).magnitude / this.speed;
    }

    /// <summary>
    /// Runs from collider center to target collider center when these exist. With no target it
    /// returns a dummy ray from the origin pointing up.
    /// </summary>
    private Ray getRayToTarget()
    {
        if (_movementTarget == null)
        {
            return new Ray(Vector3.zero, Vector3.up);
        }

        Vector3 source = this.transform.position;
        if (_collider)
        {
            source = _collider.bounds.center;
        }

        Vector3 target = _movementTarget.transform.position;
        if (_targetCollider)
        {
            target = _targetCollider.bounds.center;
        }

        target -= source;
        return new Ray(source, target);
    }


    /// <summary>
    /// Order matters: target cleanup and defend logic can replace the target before the path check
    /// and the heading are computed for this frame.
    /// </summary>
    void Update()
    {
        if (_movementTarget && !_movementTarget.activeSelf)
        {
            setTarget((GameObject)null);
        }

        // if defending, set the target to the enemy position if it's close enough
        if (_defendObject || _defendPosition != null)
        {
            // A defend position wins over a defend object. setDefendPosition and setDefendObject
            // also clear each other.
            Vector3 defPos = _defendPosition != null ? _defendPosition.Value : _defendObject.transform.position;
            float distToTarget = Vector3.Distance(this.transform.position, defPos);
            // Beyond 5 units from the defended spot, the unit fights an enemy already in attack
            // range. Otherwise it heads back when it has no target or its target is over 20 units
            // away. Within 5 units, arriving exactly at the spot stops it.
            if (distToTarget > 5)
            {
                if (_attackHandler.getTarget() != null && _attackHandler.isInAttackRange())
                {
                    if (_movementTarget != _attackHandler.getTarget())
                    {
                        setTarget(_attackHandler.getTarget());
                    }
                }
                else if (!hasTarget() || getTargetDistance() > 20)
                {
                    if (_defendObject)
                    {
                        if (_defendObject.activeSelf)
                        {
                            if (_movementTarget != _defendObject)
                            {
                                setTarget(_defendObject);
                            }
                        }
                        else
                        {
                            _defendObject = null;
                        }
                    }
                    else
                    {
                        setTarget(_defendPosition.Value);
                    }

                    // Dropping the attack target keeps the unit from being pulled back toward the
                    // enemy while it returns.
                    _attackHandler.setTarget(null);
                }
            }
            else if (getTargetPosition() == defPos)
            {
                setTarget((GameObject)null);
                // Restarting the stamp keeps the unit drifting forward for minMovementTime instead
                // of stopping dead.
                _movementStartStamp = Time.time;
            }
        }

        // check if we should try to quit using the pathfinder
        if (_movementTarget &&
            _path != null && _path.Count > 0 && Time.time - _pathCheckTimestamp > 1.0f)
        {
            // empty the path list if there are no walls between us and the target
            _pathCheckTimestamp = Time.time;
            RaycastHit rayResult = new RaycastHit();
            // This runs at most once per second. If the first thing the cast hits is the target
            // itself, the waypoints are abandoned and the unit chases directly.
            if (Physics.SphereCast(getRayToTarget(), _sphereCastThickness, out rayResult, Mathf.Infinity,
                    _losCheckMask) &&
                rayResult.collider.gameObject == _movementTarget)
            {
                _path = null;
            }

            if (_path != null)
            {
                // maybe we want to go toward the second path position
                if (_path.Count >= 2)
                {
                    // Skips a waypoint when going through the next one is shorter. Example: from
                    // the origin, with waypoints (5,0,0) and (5,0,5) and the target at (0,0,10),
                    // the routes measure 5 + 11.18 = 16.18 and 7.07 + 7.07 = 14.14, so the first
                    // waypoint is removed.
                    float firstPosDistance = (transform.position - _path[0]).magnitude +
                                             (_path[0] - _movementTarget.transform.position).magnitude;
                    float secondPosDistance = (transform.position - _path[1]).magnitude +
                                              (_path[1] - _movementTarget.transform.position).magnitude;
                    if (firstPosDistance > secondPosDistance)
                    {
                        _path.RemoveAt(0);
                    }
                }
            }
        }

        Vector3 moveDir = getMovementVector();

        if (moveDir != Vector3.zero && !hasReachedTarget())
        {
            // The constant converts degrees to radians. Example: maxAngleDelta 180 at 60 fps gives
            // a 3 degree (0.052 rad) turn limit per frame.
            float step = 0.0174532924f * maxAngleDelta * Time.deltaTime;
            Vector3 newDir = Vector3.RotateTowards(transform.forward, moveDir, step, 0.0f);

            if (_path != null && _path.Count > 0)
            {
                // When following waypoints, the unit turns instantly so it doesn't swing wide of
                // tight corners.
                newDir = moveDir;
            }

            // Flattening keeps the unit upright even when the heading has a vertical part.
            newDir.y = 0;
            transform.forward = newDir;

            if (_rigidBody)
            {
                _rigidBody.MovePosition(transform.position + transform.forward * speed * Time.deltaTime);
            }
            else
            {
                transform.position = transform.position + transform.forward * speed * Time.deltaTime;
            }
        }

        // show debug lines
        if (_path != null && _path.Count > 0)
        {
            Debug.DrawRay(_path[0] + Vector3.up * 5f, (Vector3.down) * 5, Color.yellow, 0.1f);
            Debug.DrawRay(_collider.bounds.center + Vector3.up * 5f, (Vector3.down) * 5, Color.green, 0.1f);

            if (_collider)
            {
                // A waypoint counts as reached once it lies inside the collider bounds grown by
                // 1.25 in size. Without a collider, it must be within 0.5 units.
                Bounds colBounds = _collider.bounds;
                colBounds.Expand(1.25f);
                if (colBounds.Contains(_path[0]))
                {
                    _path.RemoveAt(0);
                }
            }
            else
            {
                if ((transform.position - _path[0]).sqrMagnitude < 0.25f)
                {
                    _path.RemoveAt(0);
                }
            }
        }
        else if (hasReachedTarget())
        {
            // A point target is cleared only after any waypoints are used up and the unit has
            // arrived.
            movementVector = null;
        }
    }

    public override void setTarget(GameObject target)
    {
        // The target's MovementHandler and Collider are cached for movement prediction and for
        // aiming at collider centers. A non-null object clears movementVector so getTargetPosition
        // follows the object.
        _movementTarget = target;
        if (target != null)
        {
            this._targetMovementHandler = target.GetComponent<MovementHandler>();
            this._targetCollider = target.GetComponent<Collider>();
            movementVector = null;
        }

        if (_movementTarget == null)
        {
            movementVector = null;
        }

        _path = null;
    }

    /// <summary>
    /// A point target replaces any chased object, along with its cached components and waypoints.
    /// </summary>
    public override void setTarget(Vector3 target)
    {
        this.movementVector = target;
        this._movementTarget = null;
        this._targetCollider = null;
        this._targetMovementHandler = null;
        _path = null;
    }

    private float getTargetDistance()
    {
        return Vector3.Distance(this.transform.position, getTargetPosition());
    }

    public override bool hasTarget()
    {
        return _movementTarget != null || movementVector != null;
    }

    /// <summary>
    /// Example with minDistance 2 and maxDistance 5 while chasing an object: a distance of 3.5
    /// counts as reached, but 1 does not, because the unit must back off. A value of -1 disables
    /// either bound.
    /// </summary>
    public override bool hasReachedTarget()
    {
        if (Time.time - _movementStartStamp < minMovementTime)
            return false;

        float targetDistance = this.getTargetDistance();
        if (movementVector != null)
        {
            // For a point target, only the minDistance check applies.
            if (targetDistance <= minDistance)
            {
                return true;
            }
        }
        else
        {
            if ((maxDistance == -1 || targetDistance <= maxDistance) &&
                (minDistance == -1 || targetDistance >= minDistance))
            {
                return true;
            }
        }


        return false;

    }

    /// <summary>
    /// Prefers a point target, then the chased object's position (predicted ahead when possible),
    /// and otherwise one unit ahead of this transform.
    /// </summary>
    private Vector3 getTargetPosition()
    {
        Vector3 targetPosition;
        if (movementVector != null)
        {
            targetPosition = movementVector.Value;
        }
        else if (_movementTarget != null)
        {
            // GET A POSITION THAT SOLVES ANY FUTURE MOVEMENT OF THE TARGET
            float timeToTarget = getTimeToTarget();

            // Prediction is skipped when the target has no MovementHandler, when it is about to be
            // reached, or when it isn't moving.
            if (_targetMovementHandler == null || timeToTarget < timeCompensationLimit ||
                !_targetMovementHandler.isMoving())
            {
                return _movementTarget.transform.position;
            }

            timeToTarget = Mathf.Min(timeToTarget, maxTimeCompensation);

            // Example: target speed 4 along (1,0,0), with a time to target of 3 capped by
            // maxTimeCompensation 2, gives an offset of (8,0,0).
            Vector3 movementCompensation = _targetMovementHandler.speed * _targetMovementHandler.getDirectionVector() *
                                           timeToTarget;
            // An offset component pointing against our own facing is dropped, so the unit keeps
            // heading at the target rather than turning away.
            if (Mathf.Sign(transform.forward.x) != Mathf.Sign(movementCompensation.x))
            {
                movementCompensation.x = 0;
            }

            if (Mathf.Sign(transform.forward.y) != Mathf.Sign(movementCompensation.y))
            {
                movementCompensation.y = 0;
            }

            targetPosition = _movementTarget.transform.position + movementCompensation;
        }
        else
        {
            targetPosition = this.transform.position + this.transform.forward;
        }

        return targetPosition;
    }

    /// <summary>
    /// Gets the normalized vector in which we are supposed to go. This is calculated in a clever way so that we move towards the target while avoiding other enemies.
    /// </summary>
    /// <returns>Normalized vector for our intended movement</returns>
    public Vector3 getMovementVector()
    {
        // we've got a target
        float distanceToTarget = getTargetDistance();

        // should we check if we can see the target?
        if (_movementTarget && requireLineOfSight && Time.time-_losCheckStamp > 0.5f && distanceToTarget < maxDistance)
        {
            // Runs at most every 0.5 seconds, and only while closer than maxDistance.
            _losCheckStamp = Time.time;
            Vector3 centerB = this.transform.position;
            if (_collider)
            {
                centerB = _collider.bounds.center;
            }

            Vector3 targetPos = _movementTarget.transform.position;
            if (_targetCollider)
            {
                targetPos = _targetCollider.bounds.center;
            }

            // Both points sit at the same height, so the probe rays stay horizontal.
            centerB.y = 0.5f;
            targetPos.y = 0.5f;

            // we don't have a good movement position
            movementVector = null;

            // Candidate spots come from rotating our offset from the target about the vertical
            // axis by plus and minus 22 degrees per step, up to 110 degrees. The first spot whose
            // 0.3 radius cast first hits the target within 25 units wins. If none does,
            // movementVector stays null and the unit chases the object directly.
            const float tLimit = 6;
            bool tApproveLos = false;
            for (int i = 0; !tApproveLos && i < tLimit; i++)
            {
                RaycastHit rayHit = new RaycastHit();

                // Example: step 2 tests spots at +44 and -44 degrees around the target, at our
                // current distance.
                Vector3 src = Quaternion.AngleAxis(22*i, Vector3.up) * (centerB - targetPos) + targetPos;
                Vector3 dst = Quaternion.AngleAxis(-22*i, Vector3.up) * (centerB - targetPos) + targetPos;

                Ray checkRay = new Ray(src, targetPos - src);
                Debug.DrawRay(checkRay.origin, checkRay.direction*25, Color.blue, 0.5f);
                if (Physics.SphereCast(checkRay, 0.3f, out rayHit, 25, _losCheckMask) &&
                    _movementTarget == rayHit.collider.gameObject)
                {
                    // we found a direction where we can see the target and not run into anything
                    tApproveLos = true;

                    // only if we haven't approved position
                    if (i != 0)
                    {
                        // Step 0 is our own position, so approving it leaves movementVector null.
                        // A flanking spot becomes a point target on the ground plane.
                        src.y = 0;
                        movementVector = src;
                    }

                    break;
                }
                else if (i == 0)
                {
                    // no reason to double check
                    continue;
                }

                // approve this too
                checkRay = new Ray(dst, targetPos - dst);
                Debug.DrawRay(checkRay.origin, checkRay.direction*25, Color.blue, 0.5f);
                if (Physics.SphereCast(checkRay, 0.3f, out rayHit, 25, _losCheckMask) &&
                    _movementTarget == rayHit.collider.gameObject)
                {
                    // we found a direction where we can see the target and not run into anything
                    tApproveLos = true;
                    dst.y = 0;
                    movementVector = dst;
                    break;
                }
            }
        }

        // we still need to move
        if (_movementTarget && (distanceToTarget > maxDistance || distanceToTarget < minDistance) ||
            movementVector != null || Time.time - _movementStartStamp < minMovementTime)
        {
            // first time we've reached our position
            if (_movementStartStamp < 0)
            {
                // The first moving frame after an idle period starts the minMovementTime window.
                _movementStartStamp = Time.time;
            }

            // only attempt to avoid obstacles every second
            if (Time.time - _lookStamp > 0.5f || !_avoidingCollision)
            {
                // A new heading is computed every 0.5 seconds. Between those checks, a steered
                // avoidance heading is kept so the unit doesn't oscillate.
                _avoidingCollision = false;
                //determine if we should use pathfinder
                if (this._path != null && _path.Count > 0)
                    this._localMovement = _path[0] - this.transform.position;
                else
                {
                    _localMovement = getTargetPosition() - this.transform.position;
                }

                _localMovement.y = 0;
                _localMovement.Normalize();

                // if we need to back off instead of moving in
                if (distanceToTarget < minDistance)
                {
                    // Reversed, the unit backs away to get outside minDistance.
                    _localMovement = new Vector3(-_localMovement.x, -_localMovement.y, -_localMovement.z);
                }

                _lookStamp = Time.time;

                // try to sphere cast our way around enemies
                bool autoAdjust;
                float tryAngle = 0f;
                do
                {
                    RaycastHit rayHit = new RaycastHit();
                    Vector3 sourcePosition = this.transform.position;
                    if (_collider)
                    {
                        sourcePosition = _collider.bounds.center;
                        // The cast sits just above the ground so that it hits low obstacles and
                        // other units.
                        sourcePosition.y = _sphereCastThickness + 0.1f;
                    }

                    Debug.DrawRay(sourcePosition, _localMovement*_sphereCastLength, Color.red, 1f);
                    if (Physics.SphereCast(sourcePosition, _sphereCastThickness, this._localMovement, out rayHit,
                        _sphereCastLength))
                    {
                        if (rayHit.collider.gameObject != this._movementTarget)
                        {
                            HealthHandler health = rayHit.collider.gameObject.GetComponent<HealthHandler>();
                            // A living unit of the type this one hunts becomes both the attack
                            // target and the movement target. This also clears any waypoints and
                            // point target.
                            if (health && !health.isDead() && health.type == _typeToTarget)
                            {
                                autoAdjust = false;
                                // we cast into an enemy, we probably want to attack this target
                                if (_attackHandler)
                                {
                                    _attackHandler.setTarget(rayHit.collider.gameObject);
                                    this.setTarget(rayHit.collider.gameObject);
                                }
                            }
                            else if (this._path != null && this._path.Count > 0 ||
                                     health != null && health.type != HealthType.TYPE_NEUTRAL)
                            {
                                // oh noez, we've collided with something else, we must go the other way around :D
                                autoAdjust = true;

                                // flip flop around until we don't hit anything
                                tryAngle = (Mathf.Abs(tryAngle) + 20) * Mathf.Sign(tryAngle) * -1;
                                // The angle alternates -20, +40, -60, +80 and so on, each applied
                                // on top of the last turn. The headings tried are therefore 20
                                // degrees either side of the original, then 40 either side, and so
                                // on.
                                this._localMovement =
                                    Quaternion.AngleAxis(tryAngle, Vector3.up) * this._localMovement;

                                _avoidingCollision = true;
                            }
                            else
                            {
                                // A neutral unit, or any object without HealthHandler when there
                                // are no waypoints, doesn't trigger steering, and the heading is
                                // kept.
                                autoAdjust = false;
                            }
                        }
                        else
                        {
                            // we hit our own target
                            autoAdjust = false;
                        }
                    }
                    else
                    {
                        autoAdjust = false;
                    }

                    // Once tryAngle passes 360, at 380 after 19 turns, the search stops with the
                    // last heading tried.
                    if (Mathf.Abs(tryAngle) > 360)
                    {
                        break;
                    }
                } while (autoAdjust);
            }

            // Rotating a unit vector keeps it unit length, so the result stays normalized.
            return _localMovement;
        }
        else
        {
            // no target :(
            _movementStartStamp = -1f;
            // With nothing to chase and the minimum movement time over, the unit is marked idle
            // and Update won't move it.
            return Vector3.zero;
        }
    }

    public void setDefendPosition(Vector3 target)
    {
        // The defend position and defend object exclude each other. Update enforces defend
        // behavior each frame.
        _defendPosition = target;
        _defendObject = null;
    }

    public void setDefendObject(GameObject target)
    {
        _defendObject = target;
        _defendPosition = null;
    }
}
