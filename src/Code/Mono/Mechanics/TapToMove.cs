#region

using UnityEngine;
using UnityEngine.EventSystems;
using UnityStandardAssets.Characters.ThirdPerson;

#endregion

/// <summary>
/// Touch and mouse driven movement: each frame it records up to maxTrackedTouches touches. A tap on
/// a hostile or neutral target aims an attack, a tap on a touchable item uses it, and a tap or drag
/// on the terrain plane sets the point to walk to. Without such a point the joystick moves the
/// character, or it stops.
/// </summary>
public class TapToMove : MovementHandler
{
    public float doubleTapTimeThreshold;
    public float doubleTapDeltaThreshold;
    public Camera cam;
    public int maxTrackedTouches;
    public float moveSoundChance;
    public float attackSoundChance;

    [Tooltip("Optional indicator to show where player tapped")] public GameObject movementIndicatorPrefab;

    protected GameObject _movementIndicator;

    [Tooltip("How long the player needs to drag until sprint starts")]
    public float sprintDragDelay;

    public bool sprintRequiresDoubleTap;
    public bool sprintDisabled;
    public bool controlDisabled; //Setting this to true will prevent the player from using touch controls

    public GameObject joystick;

    [Tooltip("How the shooting will affect the speed of player movement")]
    public float shootingMovementModifier; //1 = no chnage in speed while moving and shooting, 0 = no movement while shooting

    protected float _draggingTime;
    private bool _sprinting;
    private int _terrainMask;
    private float _movementSpeedModifier = 1.0f;

    /// <summary>
    /// -1 means no finger owns the drag. Only one finger at a time steers and builds up drag time
    /// toward a sprint.
    /// </summary>
    private int _dragFingerId = -1;
    /// <summary>
    /// Set to -1 so the gap to the next tap is at least Time.time + 1, which normally exceeds
    /// doubleTapTimeThreshold.
    /// </summary>
    private float _lastTap;
    private Vector3 _lastTapLocation;

    protected ThirdPersonCharacter _controller;
    protected LevelController _levelController;
    protected AttackHandler _attackHandler;
    private HealthHandler _healthHandler;
    private Rigidbody _rigidBody;
    private JoystickHandler _joystickHandler;
    protected Vector3 _facingDirection;

    // head
    private GameObject _headObject;
    private float _headAngle;
    private float _lastHeadAngle;
    private bool _shouldLookAtTarget;

    private bool _enabled; //Setting this to 'true' will enable touch control of the player

    // touch handling
    private TouchInfo[] _touches;

    protected virtual void Start()
    {
        _controller = GetComponent<ThirdPersonCharacter>();
        _attackHandler = GetComponent<AttackHandler>();
        _healthHandler = GetComponent<HealthHandler>();
        _rigidBody = GetComponent<Rigidbody>();
        // Mask holding only the "TerrainPlane" layer, so the ground raycast ignores characters and
        // props when picking a point.
        _terrainMask = 1 << LayerMask.NameToLayer("TerrainPlane");

        if (joystick)
        {
            _joystickHandler = joystick.GetComponent<JoystickHandler>();
        }

        GameObject levelController = GameObject.Find("LevelController");
        if (levelController != null)
        {
            _levelController = levelController.GetComponent<LevelController>();
        }

        if (movementIndicatorPrefab)
        {
            _movementIndicator = Instantiate(movementIndicatorPrefab);
            _movementIndicator.SetActive(false);
        }

        _lastTap = -1;
        _sprinting = false;
        _enabled = true;
        // Sized once here, so maxTrackedTouches must not change after Start because Update indexes
        // this array with it. It must be at least 1, since mouse input writes slot 0.
        _touches = new TouchInfo[maxTrackedTouches];
    }

    /// <summary>
    /// Runs the same frame logic Unity calls. If this component is also enabled, calling it
    /// elsewhere runs that logic twice in one frame.
    /// </summary>
    public void callUpdate()
    {
        Update();
    }

    /// <summary>
    /// Whether the character is currently sprinting
    /// </summary>
    /// <returns>True while sprinting</returns>
    public override bool isMoving()
    {
        return _sprinting;
    }

    protected virtual void Update()
    {
        // disable touch input if the game is paused
        if (_levelController != null && !_levelController.gameRunning)
        {
            return;
        }

        // _healthHandler is fetched in Start without a check, so this object needs a
        // HealthHandler.
        if (!_enabled || _healthHandler.isDead())
        {
            return;
        }

        // prepare to update touches
        for (int i = 0; i < maxTrackedTouches; ++i)
        {
            // Slots keep last frame's data, but the check on updated below skips any slot not
            // rewritten this frame. Slots follow touch index, not finger id.
            _touches[i].updated = false;
        }

        // update touches
        for (int i = 0; i < Input.touchCount && i < maxTrackedTouches; i++)
        {
            Touch touch = Input.GetTouch(i);
            // Touches over UI are skipped so pressing a button does not also move or target.
            if (EventSystem.current.IsPointerOverGameObject(touch.fingerId))
            {
                continue;
            }

            _touches[i] = new TouchInfo(touch.position, touch.fingerId, touch.phase);
        }

        // simulate touch for 'debugging' in the editor
        if (!Input.touchSupported && !EventSystem.current.IsPointerOverGameObject())
        {
            if (Input.GetMouseButton(0)) // just track the mouse
            {
                _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Moved);
            }

            if (Input.GetMouseButtonDown(0)) // mouse click change to 'touch began'
            {
                _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Began);
            }

            if (Input.GetMouseButtonUp(0)) // mouse release change to 'touch ended'
            {
                _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Ended);
            }
        }

        // handle touches
        for (int i = 0; i < _touches.Length && !controlDisabled; ++i)
        {
            if (!_touches[i].updated)
            {
                continue;
            }

            // Began, Moved or Stationary touch
            if (_touches[i].phase == TouchPhase.Began || _touches[i].phase == TouchPhase.Moved ||
                _touches[i].phase == TouchPhase.Stationary)
            {
                Ray tapRay = cam.ScreenPointToRay(_touches[i].position);
                // Stays true while the tap hit nothing to attack in range or to use, so the tap
                // counts as a move command. It also stops the hit loop once false.
                bool triggerExit = true;

                if (_touches[i].phase == TouchPhase.Began) // TOUCH BEGAN
                {
                    // things we might have hit
                    RaycastHit[] rayHits = Physics.SphereCastAll(tapRay, 0.5f, 100f);
                    for (int j = 0; j < rayHits.Length && triggerExit; ++j)
                    {
                        RaycastHit hit = rayHits[j];
                        // check for health component
                        HealthHandler health = hit.collider.gameObject.GetComponent<HealthHandler>();
                        // only target hostile, neutral targets for attacking
                        if (health != null &&
                            (health.type == HealthType.TYPE_HOSTILE || health.type == HealthType.TYPE_NEUTRAL))
                        {
                            if (_attackHandler)
                            {
                                _attackHandler.setTarget(hit.collider.gameObject);
                                // Only tap controls keep a target that is out of attack range;
                                // other controls clear it.
                                if (!_attackHandler.isInAttackRange() && GameData.Instance.getControlsType() != ControlsType.CONTROLS_TAP)
                                {
                                    _attackHandler.setTarget(null);
                                }
                            }

                            if (_attackHandler.isInAttackRange())
                            {
                                triggerExit = false;
                            }
                        }

                        ITouchableItem touchableItem = hit.collider.gameObject.GetComponent<ITouchableItem>();
                        if (touchableItem != null && touchableItem.touched())
                        {
                            // look at the center of the item, but keep our up component
                            Vector3 lookAtPoint = hit.collider.bounds.center;
                            lookAtPoint.y = transform.position.y;
                            transform.LookAt(lookAtPoint);
                            triggerExit = false;
                        }
                    }

                    // if we're using it, check drag start
                    if (GameData.Instance.getControlsType() == ControlsType.CONTROLS_TAP)
                    {
                        if (triggerExit)
                        {
                            // start to move
                            if (_dragFingerId == -1)
                            {
                                _draggingTime = 0.0f;
                                _dragFingerId = _touches[i].id;
                            }
                        }
                        else
                        {
                            // Tapping something to attack or use cancels sprinting and resets drag
                            // time.
                            _sprinting = false;
                            _draggingTime = 0.0f;
                        }
                    }
                }
                else if (_touches[i].id == _dragFingerId)
                {
                    // A held drag finger builds up drag time. With triggerExit false it only
                    // re-aims the movement point once drag time passes sprintDragDelay.
                    triggerExit = false;
                    _draggingTime += Time.deltaTime;
                }

                if (GameData.Instance.getControlsType() == ControlsType.CONTROLS_TAP)
                {
                    RaycastHit terrainHit = new RaycastHit();
                    if (_touches[i].id == _dragFingerId)
                    {
                        if (triggerExit || _draggingTime > sprintDragDelay)
                        {
                            // A ray that misses the terrain layer stops sprinting but keeps the
                            // previous point.
                            if (Physics.Raycast(tapRay, out terrainHit, 100f, _terrainMask))
                            {
                                // check for second tap
                                if (_touches[i].phase == TouchPhase.Began && Time.time - _lastTap < doubleTapTimeThreshold &&
                                    Mathf.Abs((_lastTapLocation.x - _touches[i].position.x) / Screen.width) <
                                    doubleTapDeltaThreshold &&
                                    Mathf.Abs((_lastTapLocation.y - _touches[i].position.y) / Screen.width) <
                                    doubleTapDeltaThreshold)
                                {
                                    if (!sprintDisabled)
                                    {
                                        _sprinting = true;
                                    }

                                    _draggingTime = Time.time - sprintDragDelay - 1.0f; // prevent flickering
                                }

                                setTarget(terrainHit.point);
                                // single touches only move, we use the global joystick for movement
                            }
                            else
                            {
                                _sprinting = false;
                            }
                        }
                        else
                        {
                            _sprinting = false;
                        }

                        // Recorded on every frame the drag finger is down, so the double tap gap
                        // is measured from the last frame the previous finger was held.
                        _lastTap = Time.time;
                        _lastTapLocation = _touches[i].position;
                    }
                }
            }
            else if (_dragFingerId != -1 && _dragFingerId == _touches[i].id) // touch ended
            {
                _dragFingerId = -1;
                _sprinting = false;

                if (_draggingTime > sprintDragDelay)
                {
                    _lastTap = -1.0f;
                }

                _draggingTime = -1.0f;
            }
        }

        // Inside the reach radius the point is dropped, so moveTowardsTarget falls through to the
        // joystick or stop branch.
        if (hasReachedTarget())
        {
            movementVector = null;
            _sprinting = false;
        }

        // sprint!
        if (_draggingTime > sprintDragDelay && !sprintRequiresDoubleTap && !sprintDisabled)
        {
            _sprinting = true;
        }

        _attackHandler.preventAttacks = false;
        moveTowardsTarget();
        lookAtTheNearestTarget();
    }

    protected virtual void moveTowardsTarget()
    {
        if (GameData.Instance.getControlsType() == ControlsType.CONTROLS_TAP && movementVector.HasValue)
        {
            // Only x and z are filled and y stays 0, so height differences do not tilt movement.
            Vector3 direction = new Vector3();
            direction.x = movementVector.Value.x - _controller.gameObject.transform.position.x;
            direction.z = movementVector.Value.z - _controller.gameObject.transform.position.z;

            if (_movementIndicator)
            {
                _movementIndicator.SetActive(true);
                _movementIndicator.transform.position = movementVector.Value + Vector3.up * 0.1f;
            }

            Move(direction);
        }
        else
        {
            //Note: you can use either joystick or touch controls, not both at the same time
            if (_joystickHandler &&
                (_joystickHandler.stickDirection != Vector2.zero ||
                 _controller.IsAiOn)) // move using joystick instead of touches
            {
                // move according to joystick vector
                Vector3 dirVector = Quaternion.Euler(0, 0, -45) * _joystickHandler.stickDirection;
                dirVector = new Vector3(dirVector.x, 0.0f, dirVector.y);
                // A point one stick length ahead keeps hasTarget and getDirectionVector meaningful
                // while steering by joystick.
                setTarget(transform.position + dirVector);
                Move(dirVector);
            }
            else
            {
                if (_movementIndicator)
                {
                    _movementIndicator.SetActive(false);
                }

                // With no point and no stick input, the character stops and the current forward
                // becomes the base facing for head turning.
                _controller.Stop();
                _draggingTime = 0.0f;
                _facingDirection = transform.forward;
                movementVector = null;
            }
        }
    }

    /// <summary>
    /// Outside tap controls the body turns only part of the way toward the attack target from
    /// _facingDirection, and _headAngle makes up the rest.
    /// </summary>
    protected void lookAtTheNearestTarget()
    {
        _shouldLookAtTarget = false;
        if (GameData.Instance.getControlsType() != ControlsType.CONTROLS_TAP && _attackHandler.isTargetingAllowed() &&
            _attackHandler.getTarget() != null && !_attackHandler.isFiring())
        {
            GameObject target = _attackHandler.getTarget();
            if (target)
            {
                if (!_headObject)
                {
                    _headObject = Utils.findGameObjectRecursively(transform, "Head");
                }

                // face the target
                transform.LookAt(target.transform);

                // determine the difference in direction
                float destinationDifference =
                    Vector3.Angle(_facingDirection, transform.forward) * Mathf.Sign(Vector3.Cross(_facingDirection,
                        transform.forward).y);

                // in order to prevent showing the back of the character's head 
                // we'll turn back towards the forward (x, z) direction
                if (Mathf.Abs(destinationDifference) >= 105f)
                {
                    transform.forward = _facingDirection;
                }
                else
                {
                    // the closer we are the further we're allowed to get before returning to the z direction
                    // this fixes the issue of weird character movement
                    float closenessToTarget = Mathf.Clamp(Vector3.Distance(transform.position, target.transform.position), 0.0f, 6.0f);
                    // rotationFineness goes from 0 at 6 or more units away to 3 at distance 0, and
                    // directionMultiplier goes from 1 at 0 degrees to 0 at 105. For example, at 2
                    // units and 45 degrees the new forward is normalize(facing + 2 * 0.57 *
                    // toTarget).
                    float rotationFineness = (6f - closenessToTarget) / 2f;

                    // the direction mid way between the new forward and the old facing direction adjusted by closeness to target
                    float directionMultiplier = (105f - Mathf.Abs(destinationDifference)) / 105f;
                    Vector3 newHalfway = _facingDirection + transform.forward * (directionMultiplier * rotationFineness);

                    // the new forward is between the old forward and the target forward
                    transform.forward = newHalfway.normalized;

                    // The head aims at 75% of the turn measured from the old facing, and that is
                    // then re-expressed relative to the new body forward.
                    _headAngle = destinationDifference * (0.75f);
                    _shouldLookAtTarget = true;

                    Vector3 destination = Quaternion.Euler(0, _headAngle, 0) * _facingDirection;
                    float actualDifference = 
                        Vector3.Angle(transform.forward, destination) * Mathf.Sign(Vector3.Cross(transform.forward, destination).y);

                    // A jump of 5 degrees or more from the last applied angle is eased at 360
                    // degrees per second, which is 6 degrees per frame at 60 fps.
                    if (Mathf.Abs(_lastHeadAngle - actualDifference) >= 5)
                    {
                        _headAngle = _lastHeadAngle - Time.deltaTime * (360) * Mathf.Sign(_lastHeadAngle - actualDifference);
                    }
                    else
                    {
                        _headAngle = actualDifference;
                    }
                }
            }
        }
    }

    protected virtual void LateUpdate()
    {
        updateHeadRotation();
    }

    /// <summary>
    /// The twist is multiplied onto the head's current rotation each frame, so it builds up unless
    /// something rewrites that rotation every frame. Once the angle is 0 the head is left alone,
    /// and _lastHeadAngle keeps its last nonzero value.
    /// </summary>
    private void updateHeadRotation()
    {
        // handles smooth head movements
        if (_headAngle != 0)
        {
            if (!_shouldLookAtTarget)
            {
                if (_headAngle > 0)
                {
                    // Without a target the angle returns toward 0 at 120 degrees per second, and
                    // the clamp keeps it from crossing zero.
                    _headAngle = Mathf.Clamp(_headAngle - Time.deltaTime * 120, 0, _headAngle);
                }
                else
                {
                    _headAngle = Mathf.Clamp(_headAngle + Time.deltaTime * 120, _headAngle, 0);
                }
            }

            if (_headObject)
            {
                _headObject.transform.rotation = _headObject.transform.rotation * Quaternion.Euler(0, 0, _headAngle);
                _lastHeadAngle = _headAngle;
            }
        }
    }

    #region external API

    public override bool hasTarget()
    {
        return movementVector != null;
    }

    /// <summary>
    /// stop(false) halts the character but keeps the point, so the next Update moves toward it
    /// again.
    /// </summary>
    public void stop(bool removeTarget = true)
    {
        if (removeTarget)
        {
            setTarget((GameObject)null);
        }

        _controller.Stop();
    }

    /// <summary>
    /// Calculates how much time it will take us to reach our target using the current movement speed.
    /// </summary>
    public override float getTimeToTarget()
    {
        if (movementVector == null)
            return -1;
        // speed comes from rigidbody velocity in Move, so at speed 0 this is infinite, or NaN if
        // already at the point.
        return (this.transform.position - movementVector.Value).magnitude / this.speed;
    }

    public override Vector3 getDirectionVector()
    {
        if (movementVector == null)
            return Vector3.zero;
        return (movementVector.Value - this.transform.position).normalized;
    }

    /// <summary>
    /// Checks distance between ourselves and the target and compares it to the allowed range
    /// </summary>
    /// <returns>If we've gotten close enough to the target or not</returns>
    public override bool hasReachedTarget() {
        if (movementVector != null) {
            // Only consider x, z for movement
            float dx = transform.position.x - movementVector.Value.x;
            float dz = transform.position.z - movementVector.Value.z;
            // A squared horizontal distance below 0.1 means within about 0.32 units, ignoring
            // height. Having no point counts as reached.
            return (dx * dx + dz * dz) < 0.1f;
        }
        return true;
    }

    public void switchControls()
    {
        sprintRequiresDoubleTap = !sprintRequiresDoubleTap;
    }

    public override void setTarget(Vector3 target)
    {
        movementVector = target;
    }

    public override void setTarget(GameObject target)
    {
        if (target != null)
        {
            setTarget(target.transform.position);
        }
        else
        {
            movementVector = null;
        }
    }

    public void setMovementSpeedModifier(float value)
    {
        _movementSpeedModifier = value;
    }

    public float getMovementSpeedModifier()
    {
        return _movementSpeedModifier;
    }

    /// <summary>
    /// Moves the character in the specified direction and speed
    /// </summary>
    /// <param name="move">The movement direction</param>
    public void Move(Vector3 move)
    {
        _attackHandler.preventAttacks = false;

        // if we're shooting and 'auto-aim' is disabled we don't allow running speed
        float slowDown = _attackHandler.isFiring()
            ? shootingMovementModifier
            : 1;

        // While firing, the speed scale is shootingMovementModifier times the external modifier;
        // for example, 0.5 and 0.8 give 0.4.
        _controller.Move(move.normalized, slowDown * _movementSpeedModifier);
        _facingDirection = transform.forward;

        // Read back from the rigidbody, so speed is the actual velocity rather than the requested
        // one.
        speed = _rigidBody.velocity.magnitude;
    }

    /// <summary>
    /// Allow us to turn movement on or off.
    /// </summary>
    public void setEnabled(bool enabled)
    {
        _enabled = enabled;
    }

    #endregion
}
