/*
 * Abstract base for automatic attackers that picks targets, starts an attack when the cooldown
 * allows, and turns a chosen transform toward the target. Update validates the target, checks
 * range, cooldown and facing angle, then plays the animation and starts delayedAttack, which
 * applies damage after the contact delay. LateUpdate then aims rotatedTransform. Awake calls reset
 * to compute dmgModifier. Start must run equipWeapon before _specs is read, since Update, getRange
 * and the range checks all read it.
 */
using System.Collections;
using UnityEngine;

public abstract class AttackHandler : MonoBehaviour, IResetable {

	public WeaponIds weaponId;
	/// <summary>
	/// Set by equipWeapon in Start, or fetched lazily by getSpecs; setRange writes its range field
	/// directly.
	/// </summary>
	protected WeaponSpecs _specs;
	public float damageBase;
	/// <summary>
	/// Should damage scale with difficulty? Note that this is a multiplier.
	/// </summary>
	public bool damageScalesWithDifficulty = false;
	public bool damageScalesInMultiplayer = true;
	[HideInInspector]
	[Tooltip("Used to increase damage. Mostly used to increase damage for different skills but can be also used to adjust damage values for different enemies without having to create a new weapon profile if the other stats are the same.")]
	public float dmgModifier;
	[Tooltip("How long is interval between attacks")]
	public float attackIntervalModifier = 1.0f;
	public float attackAnimationSpeed = 1.0f;
	public bool allowAttack = true;
	protected GameObject _attackTarget;
	protected MovementHandler _targetMovementHandler;
	private AttackTarget _targetAttackTarget;
	protected HealthHandler _targetHealthHandler;
	protected float _attackTargetColliderRadius; //the maximum radius of the collider attached to the target
	protected float _selfColliderRadius; //the maximum radius of the collider attached to ourselves
	/// <summary>
	/// -1 means no attack has been launched yet; Start and reset both restore it.
	/// </summary>
	protected float _attackStamp; //holds the time when the last attack was launched
	[HideInInspector]
	public SimpleCallback attackCallback;
	[Tooltip("Optional animation to play.")]
	public AnimationClip attackAnimation; //Holds the animation to play when attack starts
	[Tooltip("Optional animator clip to play.")]
	public string attackAnimationTriggerName;
	protected Animation _animation; //Holds an animation object attached to the transform for animating attacks
	protected Animator _animator;
	[Tooltip("How long should the attack animation be played until the actual attack happens")]
	[Range(0.0f, 1.0f)]
	public float attackContactDelay = 0.0f; //Delay until the attack actually happens
	[Tooltip("The object we should rotate towards the target we are attacking")]
	public Transform rotatedTransform; //the object we should rotate towards the target we are attacking - it should be the object that has the weapon meshes etc as children!
	protected Vector3 _localForward; //last local forward we were rotating towards
	[Tooltip("If true, we'll keep ourselves rotated towards the target even if we are not attacking.")]
	public bool keepRotated = false;
	[Tooltip("How much we can rotate in a second. Melee attacks should be -1 or there'll be some strange behaviour")]
	public float maxAngleDelta;
	[Tooltip("If true, we'll attempt to rotate towards the position where target will be when our attack would hit. Only for ranged attacks.")]
	public bool accountForTargetMovement = false;
	[Tooltip("If true, attack animation will not be reset when new attack is started.")]
	public bool attackIsLooping = false;
	protected float _attackDuration;
	protected float _contactDelay;
	protected float _currentAttackAngle;
	/// <summary>
	/// Blocks new attacks in Update and makes isTargetingAllowed return false until reset clears
	/// it.
	/// </summary>
	public bool preventAttacks = false;
	/// <summary>
	/// Set by attackStarted and cleared, together with currentAttackDuration, by attackEnded; while
	/// it is set, Update adds frame time to the duration.
	/// </summary>
	protected bool _isAttackStarted;
	protected float currentAttackDuration;

	public SoundIds attackSound; // sound to play when attack hits

	public float attackSoundDelay = 0;

	public Skill damageIncreaseSkill;

	protected AttackHandler () {
	}

	/// <summary>
	/// reset clears the target and fills dmgModifier before any attack; with no clip the cached
	/// name is empty.
	/// </summary>
	protected virtual void Awake () {
		reset();
		_attackAnimName = attackAnimation != null ? attackAnimation.name : string.Empty;
	}

	private Collider _collider;
	/// <summary>
	/// Needs a Collider on this object, because its bounds are read right away; getClosestTarget
	/// returns null until this has run.
	/// </summary>
	protected virtual void Start () {
		_collider = GetComponent<Collider>();
		// Half of the bounds width on X serves as the radius added to range checks.
		_selfColliderRadius = _collider.bounds.extents.x;
		_forceFire = false;
		_animation = GetComponentInChildren<Animation>();
		_animator = GetComponentInChildren<Animator>();
		if (attackAnimation != null && _animation == null) {
			Debug.LogWarning("Attack animation is set but cannot be played as the Animation component is missing.");
		}
		if (_animator != null) {
			_animator.enabled = true;
		}
		_attackStamp = -1.0f;
		// Must come before the isMeleeAttack check below, which reads _specs.
		equipWeapon(ListConfig<WeaponSpecs, WeaponIds>.getSpecs(weaponId));
		if (rotatedTransform != null) {
			_localForward = rotatedTransform.forward;
		}
		if (accountForTargetMovement && _specs.isMeleeAttack) {
			accountForTargetMovement = false; //does not work with melee attacks!
		}
		if (attackAnimation && _animation != null) {
			_animation[_attackAnimName].speed = attackAnimationSpeed;
			_attackDuration = _animation[_attackAnimName].length / attackAnimationSpeed;
			_contactDelay = _attackDuration * attackContactDelay;
		}
	}

	/// <summary>
	/// Damage multiplier from base, difficulty and multiplayer factors; e.g. base 10, difficulty
	/// 1.5, multiplayer 1.2 gives 18. A live event's multiplier replaces the normal difficulty one,
	/// and the multiplayer value is a SWRVE resource attribute with GameData's scale as default.
	/// </summary>
	private void initDamageModifier () {
		float scalingModifier = 1.0f;
		if (damageScalesWithDifficulty) {
			if (GameData.Instance.isLiveEventSession()) {
				scalingModifier = GameData.Instance.getSessionLiveEvent().difficultyDamageMultiplier;
			} else {
				scalingModifier = GameData.Instance.getDamageDifficultyMultiplier();
			}
		}

		float multiPlayerModifier = 1.0f;
		if (damageScalesInMultiplayer && GameData.Instance.isMultiplayerSession()) {
			multiPlayerModifier = SWRVE.GetResourceAttribute<float>("DifficultyBalance", "MultiplayerDamageMultiplier", GameData.Instance.multiplayerEnemyDamageScale);
		}

		dmgModifier = damageBase * scalingModifier * multiPlayerModifier;
	}

	public virtual void reset () {
		initDamageModifier();
		_attackStamp = -1.0f;
		preventAttacks = false;
		setTarget(null);
	}

	public float getAttackTimestamp () {
		return _attackStamp;
	}

	public float getCurrentAngle () {
		return _currentAttackAngle;
	}

	protected virtual float getFirerateModifier () {
		return attackIntervalModifier;
	}

	public virtual void enemyKilled () {
	}

	public virtual void enemyHit () {
	}

	public Vector3 getLocalForward () {
		return _localForward;
	}

	/// <summary>
	/// Refreshing the firing state first makes the cooldown test use this frame's time; an angle of
	/// -1 means no attack was evaluated, so isAllowedAttackAngle returns false.
	/// </summary>
	protected virtual void Update () {
		updateIsFiringState();
		if (_attackTarget) {
			if (!_attackTarget.activeSelf || _targetHealthHandler.isDead()) {
				setTarget(null);
			}
		}
		_currentAttackAngle = -1.0f;
		if (preventAttacks == false && _isFiring == false) {
			// Force fire skips the range and allowAttack checks but still waits on cooldown and
			// preventAttacks.
			if ((isInAttackRange() && allowAttack) || _forceFire) {
				_currentAttackAngle = 0.0f;
				// The angle is measured on the XZ plane only; without a rotated transform or
				// target it stays 0 and counts as aligned.
				if (rotatedTransform && _attackTarget) {
					Vector2 attackVector = new Vector2(_attackTarget.transform.position.x - rotatedTransform.position.x, _attackTarget.transform.position.z - rotatedTransform.position.z);
					_currentAttackAngle = Vector2.Angle(attackVector, new Vector2(rotatedTransform.forward.x, rotatedTransform.forward.z));
				}
				if (isAllowedAttackAngle() == true) {
					if (attackAnimation && _animation != null) {
						// Non-looping clips are rewound so each attack plays from the start.
						if (attackIsLooping == false) {
							_animation[_attackAnimName].time = 0.0f;
						}
						_animation.Play(_attackAnimName);
					} else if (_animator != null && attackAnimationTriggerName.Length > 0) {
						_animator.SetTrigger(attackAnimationTriggerName);
					}
					StartCoroutine(delayedAttack());
					// Stamping now lets the updateIsFiringState call at the end of the frame mark
					// the cooldown as active.
					_attackStamp = Time.time;
					playAttackSound();
				}
			}
		}
		if (_isAttackStarted == true) {
			currentAttackDuration += Time.deltaTime;
		}
		updateIsFiringState();

	}

	private void updateIsFiringState () {
		if (_specs != null) {
			// Firing stays true until firerate times the modifier has passed since the last
			// attack.
			_isFiring = (Time.time - _attackStamp) < _specs.firerate * getFirerateModifier();
		} else {
			_isFiring = false;
		}
	}

	protected virtual void attackStarted () {
		if (_isAttackStarted == false) {
			_isAttackStarted = true;
		}
	}

	protected virtual void attackEnded () {
		_isAttackStarted = false;
		currentAttackDuration = 0f;
	}

	private bool _forceFire;
	public void setForceFire (bool state) {
		_forceFire = state;
	}

	public bool isAllowedAttackAngle () {
		if (_currentAttackAngle < 0.0f) {
			return false;
		}
		// Any weapon may attack within 2.5 degrees; melee weapons up to 90.
		return (_currentAttackAngle < 2.5f || (_specs.isMeleeAttack && _currentAttackAngle < 90.0f));
	}

	/// <summary>
	/// By default the sound is played attenuated at this transform; with Attenuation true the specs
	/// are played with the given percentage. Either way it waits attackSoundDelay.
	/// </summary>
	protected virtual void playAttackSound (bool Attenuation = false, float AttenuationPercentage = 1) {
		if (attackSound != SoundIds.SOUND_NONE) {
			SoundSpecs AttackSpecs = ListConfig<SoundSpecs, SoundIds>.getSpecs(attackSound);
			if (Attenuation == false) {
				StartCoroutine(PlaySoundAttenuatedDelayed(attackSoundDelay, attackSound, transform));
			} else {
				StartCoroutine(PlaySoundDelayed(attackSoundDelay, AttackSpecs, false, AttenuationPercentage));
			}
		}
	}

	private IEnumerator PlaySoundAttenuatedDelayed (float delay, SoundIds ids, Transform target) {
		yield return new WaitForSeconds(delay);
		AudioManager.Instance.playSoundAttenuated(ids, target);
	}

	private IEnumerator PlaySoundDelayed (float delay, SoundSpecs specs, bool isLoop, float att) {
		yield return new WaitForSeconds(delay);
		AudioManager.Instance.playSound(specs, isLoop, att);
	}

	/// <summary>
	/// Runs after Update so this rotation wins over other changes in the frame; it aims only while
	/// attacking or when keepRotated is set.
	/// </summary>
	void LateUpdate () {
		if (rotatedTransform && _attackTarget) {
			if ((isAttacking() || keepRotated)) {
				Vector3 targetForward = (_attackTarget.transform.position - rotatedTransform.position).normalized; //need to use vectors because Unity rotations and accurate restrictions don't mix well
				if (maxAngleDelta < 0.0f) {
					_localForward = targetForward;
				} else {
					targetForward.y = 0.0f; //we don't take Y into account - unnecessary and might adjust pitch during attacks
					// The step is in radians, e.g. maxAngleDelta 180 at 60 fps turns about 3
					// degrees per frame.
					_localForward = Vector3.RotateTowards(_localForward, targetForward, (Mathf.PI / 180.0f) * Time.deltaTime * maxAngleDelta, 0f);
				}
				rotatedTransform.forward = _localForward; //this should be the last place rotation is set!
			}
		}
	}

	/// <summary>
	/// A non-null target must have a Collider. On null the cached target components keep their old
	/// values. Facing is re-read so turning starts from the current direction.
	/// </summary>
	public virtual void setTarget (GameObject target) {
		_attackTarget = target;
		if (target != null) {
			_attackTargetColliderRadius = _attackTarget.GetComponent<Collider>().bounds.extents.x;
			_targetMovementHandler = target.GetComponent<MovementHandler>();
			_targetAttackTarget = target.GetComponent<AttackTarget>();
			_targetHealthHandler = target.GetComponent<HealthHandler>();
		}
		if (rotatedTransform) {
			_localForward = rotatedTransform.forward;
		}
	}

	public GameObject getClosestTarget () {
		if (LevelInfo.Instance != null && _collider != null) {
			// Hostile targets come first; neutral ones are searched only if no hostile is within
			// range.
			GameObject target = LevelInfo.Instance.findClosestPriorityAdjusted(_collider.bounds.center, true, HealthType.TYPE_HOSTILE, getRange());
			if (target == null) {
				return LevelInfo.Instance.findClosestPriorityAdjusted(_collider.bounds.center, true, HealthType.TYPE_NEUTRAL, getRange());
			}
			return target;
		}
		return null;
	}

	public void setClosestTarget () {
		setTarget(getClosestTarget());
	}

	public virtual GameObject getTarget () {
		return _attackTarget;
	}

	public WeaponSpecs getSpecs () {
		if (_specs == null) {
			_specs = ListConfig<WeaponSpecs, WeaponIds>.getSpecs(weaponId);
		}
		return _specs;
	}

	public virtual void equipWeapon (WeaponSpecs specs) {
		weaponId = specs.id;
		_specs = specs;
		setRange(specs.range);
	}

	/// <summary>
	/// After the contact delay the distance is checked again with 1.5 times the range, e.g. range 2
	/// and radii 0.5 and 0.5 still hit at up to 4 units. The callback runs whenever a target is
	/// still set, even if it was out of reach.
	/// </summary>
	public virtual IEnumerator delayedAttack () {
		yield return new WaitForSeconds(_contactDelay);
		if (_attackTarget) {
			if (Vector3.Distance(_attackTarget.transform.position, transform.position) < _specs.range * 1.5f + _attackTargetColliderRadius + _selfColliderRadius) {
				_attackTarget.GetComponent<HealthHandler>().getHit(Vector3.zero, getDamage() * dmgModifier, _specs.damageType, gameObject);
			}
			if (attackCallback != null) {
				attackCallback();
			}
		}
	}

	public virtual bool isAttacking () {
		return _attackTarget && _isFiring;
	}

	bool _isFiring = false;

	public bool isFiring () {
		return _isFiring;
	}

	public virtual float getRange () {
		return _specs.range;
	}

	public void setRange (float range) {
		_specs.range = range;
	}

	string _attackAnimName;

	/// <summary>
	/// Without a skill this is the weapon's damage; with one it is the skill's value times the
	/// weapon's damage multiplier. dmgModifier is applied on top in delayedAttack.
	/// </summary>
	public float getDamage () {
		if (damageIncreaseSkill == null) {
			return _specs.damage;
		}
		return GameData.Instance.getSkillValue(damageIncreaseSkill.Id, 0, GameData.Instance.getSkills().DamageIncreaseUpgrade) * _specs.damageMultiplier;
	}

	public virtual bool isInAttackRange () {
		if (_attackTarget == null) {
			return false;
		}
		// Both collider radii extend the reach, e.g. range 2 with radii 0.5 and 0.4 attacks under
		// 2.9 units.
		return (Vector3.Distance(transform.position, _attackTarget.transform.position) < _specs.range + _attackTargetColliderRadius + _selfColliderRadius);
	}

	public virtual bool isTargetingAllowed () {
		if (preventAttacks) {
			return false;
		}
		return true;
	}

	public bool isZeroPriority () {
		// A target without an AttackTarget component also counts as zero priority.
		return (_targetAttackTarget == null || _targetAttackTarget.defaultPriority == 0);
	}

	void onDestroy () {
		StopAllCoroutines();
	}
}
