/*
 * Implements an explosive that, once active, waits out lifeTime and then damages everything in a
 * radius, applies a status effect to it, and deactivates its GameObject. Start caches its
 * components, calls reset and then init, and makes sure the explosion effect pool exists. init
 * computes the difficulty-scaled and skill-adjusted values once. Update draws a growing life ring
 * and a damage-zone ring, and calls explode when the time runs out or the attached HealthHandler
 * dies. Update also paces a ticking sound that speeds up after the first collision. Collisions and
 * bullet hits through react lead into the same explode path, which clears the sound state before
 * deactivating.
 */
using UnityEngine;
using System.Collections.Generic;

public class SelfExploder : BulletHitReaction, IResetable {
	public string sourceId = string.Empty;

	[Tooltip("If enabled, also add a HealthHandler")]
	public bool explodeOnDeath;
	public bool explodeOnCollision;
	[Tooltip("If enabled, lifeTime will start after we collide")]
	public bool triggerOnCollision;
	
	public float lifeTime;
	
	[HideInInspector] // use getDamage() instead
	public float dmg = 0;
	public float damageBase;
	public bool damageScalesWithDifficulty;

	public float dmgRadius;
	[Tooltip("<= 0 to disable, normal strength is ~1")]
	public float cameraShakeStrength;
	public bool drawAtTarget;
	public bool drawLifeWarning;
	
	/// <summary>
	/// Objects that have a HealthHandler whose type is not listed here get neither damage nor the
	/// status effect. Objects with no HealthHandler still get the status effect.
	/// </summary>
	public HealthType[] targetTypes;
	
	[Range(0,1)]
	[Tooltip("If damage is done to TYPE_FRIENDLY, this will adjust how much damage is reduced.")]
	public float friendlyFireReduction;
	
	[Tooltip("If true, effect will be scaled (scale = radius x 2)")]
	public bool scaleExplodeEffect;
	public PoolIds explodeEffect;
	public SoundIds soundEffect;
	public StatusEffectIds effect;
	public float effectDuration;
	[HideInInspector]
	public float effectDps;
	public float dpsBase;
	public bool dpsScalesWithDifficulty;
	
	public LineRenderer lifeLineRenderer;

	// skill stuff
	public Skill damageSkill;
	public Skill radiusSkill;
	public Skill effectDurationSkill;
	public bool isDamageFromGear;
	
	protected HealthHandler _healthHandler;
	protected MovementHandler _movementHandler;
	protected bool _hasExploded = false;
	protected float _lifeStart;
	protected bool _isActive;
	
	private GameObject _owner = null;
	private LineRenderer _lineRenderer;
	private float _lineRadius;

	private float _baseDmg;
	private float _baseDmgRadius;
	private float _baseEffectDuration;
	private bool _initDone;

	public SoundIds OnCollisionSoundId = SoundIds.SOUND_NONE;
	private bool OnCollisionSoundWasPlayed = false;
	public bool CollisionSoundPlayerOnFirstCollisionOnly = true;

	public SoundIds PreBlowUpTickingSound = SoundIds.SOUND_NONE;
	public float PreBlowUpTickingSoundStartGapTime = 0.5f;
	public float PreBlowUpTickingSoundMinimumGapTime = 0.1f;
	[Range(1.1f, 5f)]
	public float PreBlowUpTickingSoundGapDivider = 2;
	/// <summary>
	/// A value of 0 means ticking is off; the first collision schedules the first tick.
	/// </summary>
	private float NextTick = 0;
	private float NextTickGap = 0; // will get updated after FirstCollisionTookPlace is true
	private bool FirstCollisionTookPlace = false;

	private bool isPoolCreated = false;
	
	protected virtual void Start() {
		_healthHandler = GetComponent<HealthHandler>();
		_lineRenderer = GetComponent<LineRenderer>();
		if (_lineRenderer == null) {
			_lineRenderer = GetComponentInChildren<LineRenderer>();
		}
		if (_lineRenderer) {
			_lineRenderer.enabled = false;
			// Sized once here; Update fills these from Utils.getCirclePoints with 36 segments.
			_lineRenderer.positionCount = 37;
			if (drawAtTarget) {
				_movementHandler = GetComponent<MovementHandler>();
			}
		}
		if (lifeLineRenderer) {
			lifeLineRenderer.enabled = false;
			lifeLineRenderer.positionCount = 37;
		}
		// reset sets _lifeStart and _isActive first, then init computes dmg, dmgRadius and
		// effectDuration.
		reset();
		init();
		
		// isPoolCreated stops one instance from repeating this setup, and PoolExists stops
		// instances from each building the shared pool.
		if (!isPoolCreated &&
			explodeEffect != PoolIds.POOLED_UNNASSIGNED) {
			var poolConfig = ListConfig<PoolSpecs, PoolIds>.getSpecs(explodeEffect);
			
			// avoid creating original pool multiple times
			if (!ListConfig<PoolSpecs, PoolIds>.PoolExists(poolConfig)) {
				poolConfig.poolSize = poolConfig.initialPoolSize;
				ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(poolConfig);
			}
			
			isPoolCreated = true;
		}
	}

	/// <summary>
	/// The _initDone guard lets the getters run init before Start does. Originals are kept in the
	/// _base fields because dmgRadius and effectDuration are overwritten below. For example,
	/// damageBase 40 with a multiplier of 1.5 gives _baseDmg 60.
	/// </summary>
	private void init() {
		if (_initDone) {
			return;
		}
		_initDone = true;

		float multiplier = damageScalesWithDifficulty ?
			GameData.Instance.getDamageDifficultyMultiplier() : 1;
		_baseDmg = damageBase * multiplier;
		_baseDmgRadius = dmgRadius;
		
		var dpsMultiplier = dpsScalesWithDifficulty ?
			GameData.Instance.getDamageDifficultyMultiplier() : 1;
		effectDps = dpsBase * dpsMultiplier;
		_baseEffectDuration = effectDuration;

		dmg = getDamage();
		dmgRadius = getDamageRadius();
		effectDuration = getEffectDurration();
	}

	public float getDamage() {
		if (!_initDone) {
			init();
		}
		// When damageSkill is set, the result comes entirely from GameData's skill value, and
		// _baseDmg and the difficulty multiplier are not used.
		return damageSkill ?
			GameData.Instance.getSkillValue(damageSkill.Id, 0,
				GameData.Instance.getSkills().DamageIncreaseUpgrade) :
			_baseDmg;
	}

	public float getDamageRadius() {
		if (!_initDone) {
			init();
		}
		return radiusSkill ?
			GameData.Instance.getSkillValue(radiusSkill.Id, 0,
				GameData.Instance.getSkills().RadiusIncreaseUpgrade) :
			_baseDmgRadius;
	}

	public float getEffectDurration() {
		if (!_initDone) {
			init();
		}
		return effectDurationSkill ?
			GameData.Instance.getSkillValue(effectDurationSkill.Id, 0,
				GameData.Instance.getSkills().DurationIncreaseUpgrade) :
			_baseEffectDuration;
	}
	
	protected virtual void Update() {
		// always render the life radius
		if (lifeLineRenderer && Time.time - _lifeStart > 0 && _isActive) {
			// The ring grows linearly over lifeTime. For example, lifeTime 2 and dmgRadius 4 give
			// a radius of 2 after 1 second.
			float curRadius = (Time.time - _lifeStart) / lifeTime * dmgRadius;
			lifeLineRenderer.SetPositions(Utils.getCirclePoints(_movementHandler && _movementHandler.movementVector.HasValue ? 
				_movementHandler.movementVector.Value : transform.position, curRadius, 36));
			lifeLineRenderer.enabled = true;
		}

		// explosion due to lifeTime(s) has run out or when the owner dies
		if ((lifeTime >= 0 && Time.time - _lifeStart > lifeTime) ||
			(explodeOnDeath && _healthHandler && _healthHandler.isDead())) {
			if (_isActive) {
				explode();
			}
		}

		// since _isActive was already set in update, also render the zone of damage
		if (_isActive && _lineRenderer) {
			if (_lineRadius < dmgRadius) {
				// The ring grows by twice dmgRadius per second, so it reaches full size in 0.5
				// seconds and is then clamped.
				_lineRadius += dmgRadius * Time.deltaTime * 2;
				_lineRadius = Mathf.Min(_lineRadius, dmgRadius);
			}

			_lineRenderer.SetPositions(Utils.getCirclePoints(_movementHandler && _movementHandler.movementVector.HasValue ? 
				_movementHandler.movementVector.Value : transform.position, _lineRadius, 36));
			_lineRenderer.enabled = true;
		}

		if (PreBlowUpTickingSound != SoundIds.SOUND_NONE &&
			NextTick > 0 &&
			Time.time > NextTick)
		{
			// Subtracting how far this frame overshot keeps the ticks from drifting. With a start
			// gap of 0.5, a divider of 2 and a minimum of 0.1, the gaps run 0.25, 0.125, 0.1, 0.1
			// and so on.
			var delay = Time.time - NextTick;
			if (NextTickGap == 0)
			{
				NextTickGap = PreBlowUpTickingSoundStartGapTime;
			}
			NextTickGap /= PreBlowUpTickingSoundGapDivider;
			NextTickGap = Mathf.Max( NextTickGap, PreBlowUpTickingSoundMinimumGapTime);
			NextTick = Time.time + NextTickGap - delay;
			AudioManager.Instance.playSound(PreBlowUpTickingSound);
		}
	}

	public virtual void reset() {
		_hasExploded = false;
		_lifeStart = Time.time;
		_lineRadius = 0;
		// When triggerOnCollision is set, the countdown and explosion are held back until the
		// first non-Player collision.
		if (triggerOnCollision) {
			_isActive = false;
		} else {
			_isActive = true;
		}
		if (_lineRenderer) {
			_lineRenderer.enabled = false;
		}
		if (lifeLineRenderer) {
			lifeLineRenderer.enabled = false;
		}
	}
	
	public void explode() {
		// This guard means repeated calls from Update, react or collisions explode only once until
		// reset.
		if (_hasExploded) {
			return;
		}
		_hasExploded = true;
		if (cameraShakeStrength > 0) {
			LevelController.Instance.SetCameraShake(cameraShakeStrength * 1.65f, 7, 0.5f, true);
		}

		// visual effect
		if (explodeEffect != PoolIds.POOLED_UNNASSIGNED && isPoolCreated) {
			var newObj = ListConfig<PoolSpecs, PoolIds>.getFromPool(explodeEffect);

			if (newObj != null) {
				newObj.transform.position = transform.position + Vector3.up * 0.2f;
				if (scaleExplodeEffect) {
					// The scale equals the diameter, so a radius of 3 gives a scale of 6.
					newObj.transform.localScale = Vector3.one * dmgRadius * 2;
				}
			}
		}
		
		// deal damage/effect to affected objects
		List<ObjectInfo> objs = LevelInfo.Instance.getObjectsInArea(transform.position, dmgRadius);
		for (int i = 0; i < objs.Count; i++) {
			var applyEffect = true;
			if (objs[i].healthHandler) {
				if (Utils.isHealthTypeInArray(objs[i].healthHandler.type, targetTypes)) {
					Vector3 dir = (objs[i].obj.transform.position - transform.position).normalized;
					// A local copy is used so the friendly reduction does not change dmg for the
					// targets that follow.
					float d = dmg;
					if (objs[i].healthHandler.type == HealthType.TYPE_FRIENDLY) {
						d *= (1 - friendlyFireReduction);
					}
					// The push force is the unit direction away from the center, scaled by 1000.
					objs[i].healthHandler.getHit(dir * 1000f, d, DamageType.TYPE_DEFAULT, _owner, isDamageFromGear, sourceId, WeaponIds.NOT_SET);
				} else {
					applyEffect = false;
				}
			}
			if (objs[i].statusEffectHandler && applyEffect) {
				objs[i].statusEffectHandler.applyStatusEffect(effect, effectDuration, effectDps, _owner);
			}
		}

		// only trigger the sound effect once
		if (soundEffect != SoundIds.SOUND_NONE) {
			AudioManager.Instance.playSoundAttenuated(soundEffect, transform, 0);
		}

		// reset the sound vars
		FirstCollisionTookPlace = false;
		OnCollisionSoundWasPlayed = false;
		NextTick = 0;
		NextTickGap = 0;

		// mark for deletion
		gameObject.SetActive(false);
	}

	public void assignOwner(GameObject owner) {
		_owner = owner;
	}

	public override void react(GameObject target) {
		explode();
	}

	protected virtual void OnCollisionEnter(Collision collision) {
		// A Player collision is ignored entirely: there is no explosion, no activation and no
		// sound.
		if (collision.gameObject.CompareTag("Player"))
		{
			return;
		}

		if (explodeOnCollision) {
			explode();
		}
		if (triggerOnCollision && !_isActive) {
			_isActive = true;
			_lifeStart = Time.time;
		}

		if (OnCollisionSoundId != SoundIds.SOUND_NONE)
		{
			if (!OnCollisionSoundWasPlayed ||
				!CollisionSoundPlayerOnFirstCollisionOnly)
			{
				var isValid = true;
				if (CollisionSoundPlayerOnFirstCollisionOnly &&
					OnCollisionSoundWasPlayed)
				{
					isValid = false;
				}

				if (isValid)
				{
					AudioManager.Instance.playSound(OnCollisionSoundId);
					OnCollisionSoundWasPlayed = true;
				}
			}
		}

		// Only the first collision schedules a tick. NextTickGap is still 0 then, so the first
		// tick plays on the next Update.
		if (!FirstCollisionTookPlace)
		{
			NextTick = Time.time + NextTickGap;
			FirstCollisionTookPlace = true;
		}
	}
}
