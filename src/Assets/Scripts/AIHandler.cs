/*
 * Coordinates the sibling health, attack, movement and status components of an AI unit. Each frame
 * Update turns the attack and movement handlers on or off and looks for a new target at most every
 * 0.5 s. It plays the spawn clip or trigger, effect and sound once, and holds the unit still until
 * that animation ends. It also picks idle or run animation, using either legacy Animation clips or
 * Animator bools. Death callbacks are added in OnEnable and removed in OnDisable. attackedBy can
 * turn nearby allies of the same health type onto the attacker.
 */
using System.Collections;
using UnityEngine;

public class AIHandler : MonoBehaviour, IResetable {
  /// <summary>
  /// When true, an Animator plays the spawn trigger and the "IsWalking", "IsStopped" and "IsDeath"
  /// bools; otherwise the legacy Animation plays the run, idle and spawn clips.
  /// </summary>
  public bool isAnimationControllerActive;
  public AnimationClip run;
  public AnimationClip idle;
  public AnimationClip spawn;
  public string spawnAnimatorTriggerName;
  public SoundIds SpawnSoundEffect = SoundIds.SOUND_NONE;
  [Range(0, 1)]
  public float SpawnSoundEffectProbability = 1;
  public PoolIds spawnEffect;
  public EnemyIds enemyId;
  public bool isPlayerOwned;
  public float BossModeScaler = 2.5f;
  /// <summary>
  /// Priority of the current target, set by findTarget from AttackTarget.defaultPriority or raised
  /// by an attacked ally in attackedBy; an ally switches to an attacker only when the attacker's
  /// priority is higher than this.
  /// </summary>
  protected int _targetPriority;
  protected HealthHandler _healthHandler;
  protected AttackHandler _attackHandler;
  protected MovementHandler _movementHandler;
  protected StatusEffectHandler _statusHandler;
  protected Animation _animation;
  protected Collider _collider;
  protected Rigidbody _rigidBody;
  /// <summary>
  /// Y position, per unit of scale, at which the bottom of the box collider sits at world y = 0;
  /// set in OnEnable and read by isGrounded.
  /// </summary>
  protected float _groundedY;
  public SoundIds deathSound;
  protected bool _spawnPlayed;
  protected bool _spawnFinished;
  /// <summary>
  /// Time of the last findTarget call, used to allow a new search at most every 0.5 s.
  /// </summary>
  protected float _lastTargetCheckStamp;
  /// <summary>
  /// While true, Update neither turns the handlers on nor searches for targets; set during the
  /// spawn animation and by lockInternalState.
  /// </summary>
  protected bool _lockInternalState;

  //false - don't record this type of enemy. Used for summoning mechs
  public bool recordKillFlag = true;


  private Animator currentAnimator;
  private Coroutine _stateRoutine;
  /// <summary>
  /// Makes the spawn effect pool grow only once per instance, even when Start runs again after
  /// pooling.
  /// </summary>
  private bool isPoolCreated;
  public float runAnimationSpeed = 1;

  /// <summary>
  /// The Animator is looked up in both branches, but when the controller is inactive it is disabled
  /// so that only the legacy clips drive the model.
  /// </summary>
  protected virtual void Awake() {
    _rigidBody = GetComponent<Rigidbody>();

    if (isAnimationControllerActive) {
      currentAnimator = GetComponentInChildren<Animator>();
    }
    else {
      currentAnimator = GetComponentInChildren<Animator>();
      if (currentAnimator) {
        currentAnimator.enabled = false;
      }
    }
  }

  protected virtual void OnEnable() {
    if (_rigidBody != null) {
      // Lets the unit fall again after it is enabled; Update freezes Y once isGrounded holds.
      _rigidBody.constraints &= ~RigidbodyConstraints.FreezePositionY;
    }
    // Example: a box collider with size.y 2 and center.y 0.5 gives 0.5, so at scale 1 the unit
    // counts as grounded at y 0.5.
    _groundedY = GetComponent<BoxCollider>().size.y * 0.5f - GetComponent<BoxCollider>().center.y;

    _healthHandler = GetComponent<HealthHandler>();
    if (_healthHandler) {
      // These are paired with the removals in OnDisable, so each enable cycle of a pooled object
      // registers them only once.
      _healthHandler.addOnDeathCallback(recordKillEvent);
      _healthHandler.addOnDeathCallback(CheckStarCondition);
    }
  }

  protected virtual void OnDisable() {
    if (_healthHandler) {
      _healthHandler.removeOnDeathCallback(recordKillEvent);
      _healthHandler.removeOnDeathCallback(CheckStarCondition);
    }
  }

  protected virtual void Start() {
    if (_healthHandler) {
      _healthHandler.attackedCallback = attackedBy;
    }

    _attackHandler = GetComponent<AttackHandler>();
    _movementHandler = GetComponent<MovementHandler>();
    _statusHandler = GetComponent<StatusEffectHandler>();
    _animation = GetComponentInChildren<Animation>();
    _collider = GetComponent<Collider>();

    if (_movementHandler && run && !isAnimationControllerActive) {
      // The legacy run clip speed is set once here; the Animator path ignores runAnimationSpeed.
      _animation[run.name].speed = runAnimationSpeed;
    }
    _lockInternalState = false;
    _lastTargetCheckStamp = 0;

    // Grows the pool to its initial size before Update first takes a spawn effect from it.
    if (!isPoolCreated && spawnEffect != PoolIds.POOLED_UNNASSIGNED) {
      PoolSpecs specs = ListConfig<PoolSpecs, PoolIds>.getSpecs(spawnEffect);
      specs.poolSize = specs.initialPoolSize;
      ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(specs);
      isPoolCreated = true;
    }
  }

  private bool isGrounded() {
    // Tolerance is 0.0001 world units; e.g. _groundedY 0.5 at scale 2 is grounded near y = 1.
    return Mathf.Abs(transform.position.y - _groundedY * transform.localScale.y) < 0.0001f;
  }

  protected virtual void Update() {
    //obviously something went wrong; limit the distance to -1000
    if (Mathf.Abs(transform.position.y) > 1000) {
      if (_healthHandler) {
        _healthHandler.setHealth(0);
      }
      else {
        gameObject.SetActive(false);
      }
    }

    if (_rigidBody != null && (_rigidBody.constraints & RigidbodyConstraints.FreezePositionY) == 0 && isGrounded()) {
      _rigidBody.constraints |= RigidbodyConstraints.FreezePositionY;
    }


    // The state logic runs only while the unit is alive; a dead unit goes through kill() each
    // frame instead.
    if (!_healthHandler || !_healthHandler.isDead()) {
      if (!_lockInternalState) {
        if (_movementHandler && _movementHandler.movementVector != null) {
          _movementHandler.enabled = true;
        }
        else if (_attackHandler) {
          _attackHandler.enabled = true;
        }
        // An attack normally stops movement, but a zero-priority attack keeps the unit moving and
        // still allows new target searches.
        if (_attackHandler && _attackHandler.isAttacking()) {
          if (_movementHandler) {
            _movementHandler.enabled = false;
          }
          if (_attackHandler.isZeroPriority()) {
            if (_movementHandler) {
              _movementHandler.enabled = true;
            }
            if (Time.time - _lastTargetCheckStamp > 0.5f) {
              findTarget();
            }
          }
        }
        else {
          if (_movementHandler) {
            _movementHandler.enabled = true;
          }
          // Searches again when movement is idle with no target, or when the attack target is
          // missing, inactive, has its health handler disabled or has no health left; e.g. a check
          // at 10.2 s allows the next one only after 10.7 s.
          if (
            (_movementHandler && _movementHandler.enabled && _movementHandler.movementVector == null && !_movementHandler.hasTarget())
            || _attackHandler && _attackHandler.enabled && (
              _attackHandler.getTarget() == null
              || !_attackHandler.getTarget().activeSelf
              || !_attackHandler.getTarget().GetComponent<HealthHandler>().enabled
              || _attackHandler.getTarget().GetComponent<HealthHandler>().getHealth() <= 0
            )
          ) {
            if (Time.time - _lastTargetCheckStamp > 0.5f) {
              findTarget();
            }
          }
        }
      }
    }
    else {
      kill();
    }

    // Runs once per spawn (reset clears the flag). When a spawn clip or trigger exists, both
    // handlers stay off until the clip ends.
    if (!_spawnPlayed) {
      if ((spawn != null && _animation != null) || (isAnimationControllerActive && spawnAnimatorTriggerName.Length > 0)) {
        if (_animation != null && spawn != null) {
          AnimationClip anim = _animation.GetClip(spawn.name);
          if (anim != null) {
            _animation.Play(spawn.name);
          }
        }

        if (isAnimationControllerActive) {
          currentAnimator.enabled = true;
          currentAnimator.SetTrigger(spawnAnimatorTriggerName);
        }

        _lockInternalState = true;
        if (_movementHandler) {
          _movementHandler.enabled = false;
        }
        if (_attackHandler) {
          _attackHandler.enabled = false;
        }
      }

      // The spawn effect is taken from the pool made in Start; if Start has not run yet, no effect
      // is shown.
      if (spawnEffect != PoolIds.POOLED_UNNASSIGNED && isPoolCreated) {
        ListConfig<PoolSpecs, PoolIds>.getFromPool(spawnEffect).transform.position = transform.position;
      }

      if (SpawnSoundEffect != SoundIds.SOUND_NONE) {
        var spawnSoundRealProbability = UnityEngine.Random.Range(0, 1f);
        if (spawnSoundRealProbability <= SpawnSoundEffectProbability) {
          AudioManager.Instance.playSoundAttenuated(SpawnSoundEffect, transform);
        }
      }

      _spawnPlayed = true;
    }

    if (_spawnPlayed && !_spawnFinished) {
      // With no legacy Animation component this completes on the first frame after spawn, so
      // Animator spawn triggers do not hold the unit.
      if (_animation == null || !_animation.isPlaying) {
        _spawnFinished = true;
        if (_movementHandler) {
          _movementHandler.enabled = true;
        }
        if (_attackHandler) {
          _attackHandler.enabled = true;
        }
        _lockInternalState = false;
      }
    }
    else {
      // The animation follows movement: idle when the target is reached or missing, run otherwise;
      // when movement is off and no attack is running, idle.
      if (_movementHandler && _movementHandler.enabled) {
        if (_movementHandler.hasReachedTarget() || !_movementHandler.hasTarget()) {
          if (idle != null && !isAnimationControllerActive) {
            _animation.Play(idle.name);
          } else if (isAnimationControllerActive) {
            currentAnimator.SetBool("IsWalking", false);
          }

        }
        else if (run != null && !isAnimationControllerActive) {
          _animation.Play(run.name);
        } else if (isAnimationControllerActive) {
          currentAnimator.SetBool("IsWalking", true);
        }
      }
      else if (_attackHandler && !_attackHandler.isAttacking()) {
        if (idle != null && !isAnimationControllerActive) {
          _animation.Play(idle.name);
        }
        else if (isAnimationControllerActive) {
          currentAnimator.SetBool("IsWalking", false);
        }
      }
    }
  }

  public void stopAnimation() {
    if (_animation != null && !isAnimationControllerActive) {
      _animation.Stop();
    } else if (isAnimationControllerActive) {
      // The Animator is disabled after the bool is set; startAnimation must run before it reacts
      // to changes again.
      currentAnimator.SetBool("IsStopped", true);
      currentAnimator.enabled = false;
    }
  }

  /// <summary>
  /// Only the Animator path resumes here; stopped legacy clips restart through Update's animation
  /// selection.
  /// </summary>
  public void startAnimation() {
    if (isAnimationControllerActive) {
      currentAnimator.SetBool("IsStopped", false);
      currentAnimator.enabled = true;
    }
  }

  /// <summary>
  /// A new call cancels the pending unlock, so the latest delay wins; e.g. lock(2) at t=0 then
  /// lock(1) at t=1.5 unlocks at t=2.5.
  /// </summary>
  public void lockInternalState(float time) {
    _lockInternalState = true;
    if (_stateRoutine != null) {
      StopCoroutine(_stateRoutine);
    }
    _stateRoutine = StartCoroutine(unlockState(time));
  }

  private IEnumerator unlockState(float delay) {
    yield return new WaitForSeconds(delay);
    _stateRoutine = null;
    _lockInternalState = false;
  }

  protected Vector3 getCenter() {
    if (_collider) {
      return _collider.bounds.center;
    }
    return transform.position;
  }

  /// <summary>
  /// Searches for the closest friendly-type object using priority-adjusted distance from the
  /// collider center. If none is found, the old target stays, but the timestamp still updates.
  /// </summary>
  protected virtual void findTarget() {
    _lastTargetCheckStamp = Time.time;
    GameObject newTarget = LevelInfo.Instance.findClosestPriorityAdjusted(getCenter(), HealthType.TYPE_FRIENDLY);
    if (newTarget != null) {
      AttackTarget targetScript = newTarget.GetComponent<AttackTarget>();
      _targetPriority = targetScript == null ? 0 : targetScript.defaultPriority;

      if (_attackHandler) {
        _attackHandler.setTarget(newTarget);
      }
      if (_movementHandler) {
        _movementHandler.setTarget(newTarget);
      }
    }
  }

  private void recordKillEvent() {
    if (recordKillFlag) {
      GameData.Instance.recordKill(enemyId, gameObject);
    }
  }

  protected virtual void kill() {
    kill(true, true);
  }
  /// <summary>
  /// With recordDeath false, the kill callback is unregistered before the health handler dies, and
  /// the enemy spawn count is reduced instead.
  /// </summary>
  public virtual void kill(bool playDeathSound, bool recordDeath) {
    if (!recordDeath) {
      _healthHandler.removeOnDeathCallback(recordKillEvent);
      GameData.Instance.DecreaseEnemySpawnCount();
    }

    if (isAnimationControllerActive) {
      currentAnimator.SetBool("IsDeath", true);
    }

    if (playDeathSound) {
      if (deathSound != SoundIds.SOUND_NONE) {
        AudioManager.Instance.playSoundAttenuated(deathSound, transform);
      }
    }

    if (_movementHandler) {
      _movementHandler.enabled = false;
      _movementHandler.setTarget(null);
    }

    if (_attackHandler) {
      _attackHandler.enabled = false;
      _attackHandler.StopAllCoroutines();
      _attackHandler.setTarget(null);
    }

    if (_healthHandler) {
      _healthHandler.kill();
    }
    else {
      // Without a health handler the object is just deactivated.
      gameObject.SetActive(false);
    }

    // Cancels a pending unlock from lockInternalState so it cannot fire after death.
    if (_stateRoutine != null) {
      StopCoroutine(_stateRoutine);
      _stateRoutine = null;
    }
  }

  /// <summary>
  /// Ignores a null attacker. Each ally within 4 units whose health type matches is picked with a
  /// random chance: it joins in only when Random.Range(0, 4f) is at least its distance, so an ally
  /// 1 unit away joins about 3 times in 4.
  /// </summary>
  protected virtual void attackedBy(GameObject attacker) {
    if (attacker == null) {
      return;
    }

    // Find ally close to this one and if attacker has higher priority 
    // make current target of the ally same as attacker
    // This priority of the attacker is being transfered with the new target.
    // Once a new real target with higher priority is found, 
    // ally will target that target instead of this one.
    var _objList = LevelInfo.Instance.getObjectsInArea(this.transform.position, 4f);
    for (int i = 0; i < _objList.Count; i++) {
      if (_objList[i].aiHandler != null && _objList[i].healthHandler != null && (_objList[i].healthHandler.type == _healthHandler.type)) {
        var randomRadius = Random.Range(0, 4f);
        var distanceToUnit = Vector3.Distance(_objList[i].obj.transform.position, this.transform.position);
        if (randomRadius >= distanceToUnit) {
          AttackTarget attackerTargetScript = attacker.GetComponent<AttackTarget>();
          int attackerPriority = attackerTargetScript == null ? 0 : attackerTargetScript.attackerPriority;

          // An ally is redirected only when its current target priority is lower than the
          // attacker's attackerPriority, and only while this unit itself is not attacking; the
          // ally then takes on that priority.
          if (_objList[i].aiHandler._targetPriority < attackerPriority) {
            if (this._attackHandler == null || !this._attackHandler.isAttacking()) {
              _objList[i].aiHandler._targetPriority = attackerPriority;

              AttackHandler attackHandler = _objList[i].aiHandler._attackHandler;
              if (attackHandler) {
                attackHandler.setTarget(attacker);
              }
              MovementHandler movementHandler = _objList[i].aiHandler._movementHandler;
              if (movementHandler) {
                movementHandler.setTarget(attacker);
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Brings a pooled unit back for another spawn: clearing both spawn flags makes Update replay the
  /// spawn sequence, and the legacy spawn clip restarts at once.
  /// </summary>
  public virtual void reset() {
    _spawnPlayed = false;
    _spawnFinished = false;
    if (_animation != null) {
      _animation.Stop();
      if (spawn != null) {
        AnimationClip anim = _animation.GetClip(spawn.name);
        if (anim != null) {
          _animation.Play(spawn.name);
        }
      }
    }

    if (_stateRoutine != null) {
      StopCoroutine(_stateRoutine);
    }
    _stateRoutine = null;

    if (_rigidBody != null) {
      _rigidBody.velocity = Vector3.zero;
    }
  }

  private void CheckStarCondition()
  {
    // Calls the level's kill callback only when the last damage came from the player.
    if(_healthHandler.isLastDamageFromPlayer && LevelController.Instance && LevelController.Instance.AIKillCallback != null)
    {
      LevelController.Instance.AIKillCallback();
    }
  }
}
