/*
 * Ranged attack component on top of AttackHandler. equipWeapon copies the weapon specs into local
 * state and prepares a bullet pool and muzzle flash. delayedAttack checks the clip or overheat
 * state and calls createBullet, which starts one createSingleBullet coroutine per bullet. Each
 * coroutine takes a pooled bullet, places it at a rotating spawn point, scales its damage and
 * picks its target by a fixed priority. Update drives the reload timer and its fill bar, keeps a
 * marker under the current target and starts an automatic reload after idle time. Firing either
 * counts _ammo down until startReload and weaponReloaded refill it, or, with the overheat option,
 * feeds an OverheatHandler that blocks firing when too hot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShootingHandler : AttackHandler
{
	[Tooltip("Optional spawn position for the bullets. By default bullets will be fired in front of the object this script is assiged to.")]
	public Transform bulletSpawn;

	[Tooltip("Optional spawn position for the bullets for short distanse. By default bullets will be fired in front of the object this script is assiged to.")]
	public Transform bulletSpawnShort;

	[Tooltip("For multiple bullet spawns, changed with every shot.")]
	public Transform[] bulletSpawns;

	public Transform FlamethrowerViewfinder;

	[Tooltip("Optional. Must be filled image")]
	public Image reloadIndicator;
	/// <summary>
	/// Shown by equipWeapon, startReload and weaponReloaded only when the overheat option is off.
	/// </summary>
	public GameObject reloadIndicatorBase;

	[Tooltip("Optional. An indicator to show under the target enemy")]
	public GameObject targetingIndicatorPrefab;

	[Tooltip("Shoot in the direction our barrel is pointing instead of setting our target as bullet target")]
	public bool shootForward;

	[Tooltip("If true weapon use overheat system instead clip and reload")]
	public bool isOverheatSystemAvaible;

	/// <summary>
	/// Copied onto every bullet this handler fires.
	/// </summary>
	public bool isDamageFromGear;

	private bool _isWeaponWithMuzzleFlash;
	/// <summary>
	/// Created in equipWeapon under bulletSpawn, moved to the active spawn when spawns rotate, and
	/// switched on for _weaponMuzzleFlashTime seconds per shot.
	/// </summary>
	private GameObject _weaponMuzzleFlash;
	public string _weaponMuzzleFlashPath;
	public float _weaponMuzzleFlashTime;
	[Header("Audio Attenuation on Player Distance")]
	[Space(4)]
	public bool EnableAudioAttenuationOnPlayerDistance;

	[Tooltip("If clip < 50% and time since last attack is longer than this, reload")]
	public float autoReloadAfterSeconds = -1;
	/// <summary>
	/// Distances in world units; playAttackSound squares both before use.
	/// </summary>
	public float AttenuationVolumeRangeMin = 1;

	public float AttenuationVolumeRangeMax = 13;

	protected bool _isReloading;
	public OverheatHandler _overheatHandler { get; protected set; }
	/// <summary>
	/// Rounds left in the clip: filled on equip, reset and reload, lowered per bullet only without
	/// the overheat option, and zeroed when a reload starts.
	/// </summary>
	protected int _ammo;
	private float _bulletForce;
	/// <summary>
	/// Time.time when the current reload began; reset sets it to -1.
	/// </summary>
	private float _reloadStamp;

	/// <summary>
	/// Sampled at currentAttackDuration in getRotatedVectorWithSpread to get a spread angle in
	/// degrees.
	/// </summary>
	protected WeaponsAttributes _spreadOfFire;

	// Reload time for the current weapon
	protected float _reloadTime;

	// Alternate between bullet spawns
	private int _bulletSpawnIndex;
	//Current amount of bullets
	protected int _nrOfBullets;

	// Instantiated indicator
	private GameObject _targetingIndicator;

	// Used for moving the targeting indicator to targets center
	private Collider _targetCollider;

	// Used for moving / resizing the indicator when target changes
	private GameObject _previousTarget;
	/// <summary>
	/// World point to shoot at when no target object is set; Vector3.zero means none.
	/// </summary>
	protected Vector3 _attackTargetPosition;

	protected override void Start()
	{
		// With the overheat option on, later code reads this handler without null checks, so an
		// OverheatHandler is expected on the same object.
		if (isOverheatSystemAvaible)
			_overheatHandler = GetComponent<OverheatHandler>();

		base.Start();
		if (_specs.isMeleeAttack)
		{
			Debug.LogError("Assigned a melee attack for a ranged attack handler!");
		}

		// Instantiate targetingIndicator
		if (targetingIndicatorPrefab)
		{
			// One marker per handler, kept hidden until Update finds a target.
			_targetingIndicator = Instantiate(targetingIndicatorPrefab);
			_targetingIndicator.SetActive(false);
		}

		// Start with the first bullet spawn
		_bulletSpawnIndex = 0;
	}

	public override void reset()
	{
		base.reset();
		// Without equipped specs only the reload state and the bar are reset.
		if (_specs != null)
		{
			_ammo = _specs.clipSize;
			_bulletForce = _specs.bulletForce;
			_nrOfBullets = _specs.nrOfBullets;
			// spread of fire
			_spreadOfFire = _specs.spreadOfFire;
			_isWeaponWithMuzzleFlash = _specs.isWeaponWithMuzzleFlash;
			_weaponMuzzleFlashPath = _specs.muzzleFlashPath;
			_weaponMuzzleFlashTime = _specs.muzzleFlashTime;
		}
			
		if (reloadIndicator)
		{
			reloadIndicator.fillAmount = 1;
		}
		_reloadStamp = -1;
		_isReloading = false;
	}

	/// <summary>
	/// Places the marker at the bottom of the target's collider bounds, or at its pivot without a
	/// collider, and sizes it from the collider; Update calls it every frame while a target exists.
	/// </summary>
	private void setTargetingIndicator(GameObject target, Collider targetCollider)
	{
		// Default size
		float sizeModifier = 0.2f;

		// Update position and target before setting active if new, to avoid indicator resizing/moving from previous target
		_targetingIndicator.SetActive(true);

		// Update position below target (approx center of mass)
		Vector3 indicatorPos = target.transform.position;

		if (targetCollider)
		{
			// Center minus half the height is the bottom face of the bounds; bounds 1.5 wide and 3
			// tall give a size of min(1.5, 3) / 7.5 = 0.2, the same as the default.
			indicatorPos = targetCollider.bounds.center + Vector3.down * targetCollider.bounds.extents.y;

			// Recalculate relative to target size
			sizeModifier = Mathf.Min(targetCollider.bounds.size.x, targetCollider.bounds.size.y) / 7.5f;
		}

		_targetingIndicator.transform.position = indicatorPos;

		// If new target, animate scale
		if (_previousTarget != target)
		{
			// Starts at twice the size and shrinks to it over 0.5 s; later frames for the same
			// target only move it, so the animation plays once per target.
			_previousTarget = target;

			// Grow from too big to targeting size
			_targetingIndicator.transform.localScale = Vector3.one * sizeModifier * 2;
			iTween.ScaleTo(_targetingIndicator, Vector3.one * sizeModifier, 0.5f);
		}
	}

	protected override void Update()
	{
		base.Update();
		if (_isReloading)
		{
			if (reloadIndicator)
			{
				// With a 2 s reload, 0.5 s in gives a fill of 0.25.
				reloadIndicator.fillAmount = Mathf.Clamp((Time.time - _reloadStamp) / _reloadTime, 0, 1);
			}
			// Strictly greater, so an instant reload started this frame completes in a later
			// frame's Update.
			if (Time.time - _reloadStamp > _reloadTime)
			{
				weaponReloaded();
			}
		}
		else if (reloadIndicator)
		{
			// Outside a reload the bar shows the clip ratio, e.g. 3 of 12 rounds gives 0.25.
			reloadIndicator.fillAmount = Mathf.Clamp((float)_ammo / (float)_specs.clipSize, 0, 1);
		}

		if (_targetingIndicator)
		{
			if (_attackTarget != null)
			{
				setTargetingIndicator(_attackTarget, _targetCollider);
			}
			else
			{
				// Un-set
				if (_previousTarget && !_previousTarget.activeSelf)
				{
					// The last target is forgotten only once it is deactivated, so aiming again at
					// a still-active object skips the grow animation.
					_previousTarget = null;
				}
				_targetingIndicator.SetActive(false);
			}

		}


		// Integer halving: with clipSize 5 the threshold is 2, so 0 or 1 rounds left plus a long
		// enough pause since _attackStamp start a reload.
		if (!_isReloading && autoReloadAfterSeconds > 0 && Time.time - _attackStamp > autoReloadAfterSeconds && _ammo < _specs.clipSize / 2)
		{
			startReload();
		}

	}

	public override void setTarget(GameObject target)
	{
		// Cleared before the base call so an object target replaces any earlier world point.
		_attackTargetPosition = Vector3.zero;
		base.setTarget(target);
		if (target != null)
			_targetCollider = target.GetComponent<Collider>();
		else
		{
			_targetCollider = null;
			if (_targetingIndicator != null)
				_targetingIndicator.SetActive(false);
		}
	}

	public void setTarget(Vector3 target)
	{
		// setTarget(null) drops the object target, hides the marker and zeroes the point, so the
		// point has to be stored after it.
		setTarget(null);
		_attackTargetPosition = target;
	}

	protected override void playAttackSound(bool Attenuation = false, float AttenuationPercentage = 1)
	{
		// No attack sound plays while reloading.
		if (!_isReloading == true)
		{
			if (EnableAudioAttenuationOnPlayerDistance)
			{
				float AttenuationMaxPowerDistance = AttenuationVolumeRangeMax * AttenuationVolumeRangeMax;
				float AttenuationMinPowerDistance = AttenuationVolumeRangeMin * AttenuationVolumeRangeMin;
				float playerDistance = (transform.position - LevelController.Instance.player.transform.position).sqrMagnitude;
				// Volume share falls with squared distance: with range 1 to 13 (squared 1 to 169),
				// a player 5 units away gives (169 - 25) / 169 ≈ 0.85, one at 0 units gives 1, and
				// one at 13 or more gives the floor 1 / 169.
				float attenuationPercentage = Mathf.Clamp(AttenuationMaxPowerDistance - playerDistance, AttenuationMinPowerDistance, AttenuationMaxPowerDistance) / AttenuationMaxPowerDistance;
				base.playAttackSound(true, attenuationPercentage);
			}
			else
				base.playAttackSound(false, 1);
		}
	}

	/// <summary>
	/// Equip a weapon and use it's sprites/partilce systems to attack
	/// </summary>
	public override void equipWeapon(WeaponSpecs specs)
	{
		base.equipWeapon(specs);
		//set up bullet pooling
		if (!ListConfig<WeaponSpecs, WeaponIds>.PoolExists(specs))
		{
			// The first equip of a weapon creates its pool at the initial size; later equips reuse
			// that pool.
			specs.poolSize = specs.initialPoolSize;
			ListConfig<WeaponSpecs, WeaponIds>.AddNewElementsToPool(specs);
		}

		_isReloading = false;

		if (reloadIndicatorBase && !isOverheatSystemAvaible)
		{
			reloadIndicatorBase.SetActive(true);
		}

		//set up variables for this particular weapon
		_bulletForce = specs.bulletForce;

		_spreadOfFire = specs.spreadOfFire;

		_nrOfBullets = _specs.nrOfBullets;

		_ammo = specs.clipSize;

		_isWeaponWithMuzzleFlash = _specs.isWeaponWithMuzzleFlash;

		if (_isWeaponWithMuzzleFlash)
		{
			_weaponMuzzleFlashPath = _specs.muzzleFlashPath;
			_weaponMuzzleFlashTime = _specs.muzzleFlashTime;

			// Parented to bulletSpawn at its local origin so the flash follows the barrel.
			_weaponMuzzleFlash = Instantiate(Resources.Load(_weaponMuzzleFlashPath), new Vector3(0, 0, 0), Quaternion.Euler(Vector3.zero), bulletSpawn) as GameObject;
			_weaponMuzzleFlash.transform.localPosition = Vector3.zero;
			_weaponMuzzleFlash.transform.localRotation = Quaternion.Euler(Vector3.zero);

		}
		if (_overheatHandler && isOverheatSystemAvaible)
		{
			_overheatHandler.Initialization(specs);
		}

	}

	public bool isReloading()
	{
		return _isReloading;
	}

	public virtual float getReloadTime()
	{
		return _specs.reloadTime;
	}


	/// <summary>
	/// Ends a reload; Update calls it once the timer passes _reloadTime. Setting _attackStamp one
	/// firerate back makes the time since the last attack read as a full fire interval.
	/// </summary>
	private void weaponReloaded()
	{
		_isReloading = false;
		// Without clips, we always just reload full
		_ammo = _specs.clipSize;
		// Do not allow to start attacking too early in case of the player
		_attackStamp = Time.time - _specs.firerate;

		if (reloadIndicatorBase && !isOverheatSystemAvaible)
		{
			reloadIndicatorBase.SetActive(true);
		}
	}

	public override bool isAttacking()
	{
		// Reloading or cooling overrides the base state, so no attack is reported in those phases.
		if (_isReloading || (isOverheatSystemAvaible && _overheatHandler.IsCooling))
		{
			return false;
		}
		else
		{
			return base.isAttacking();
		}
	}

	/// <summary>
	/// Initiate a new clip, indicator showing this 
	/// </summary>
	public virtual void startReload(bool instantReload = false)
	{
		// Emptying the clip means a reload always refills from zero, even if it starts with rounds
		// left.
		_ammo = 0;
		_isReloading = true;

		// Read once per reload, so the running timer stays fixed. With instantReload the stamp is
		// set one full reload back, so the bar starts full and the reload ends in a later frame's
		// Update.
		_reloadTime = getReloadTime();

		// Make start of indicator without delay
		_reloadStamp = instantReload ? Time.time - _reloadTime : Time.time;

		if (reloadIndicatorBase && !isOverheatSystemAvaible)
		{
			reloadIndicatorBase.SetActive(true);
		}

	}

	/// <summary>
	/// Virtual hook; by default the inherited dmgModifier multiplies each bullet's damage.
	/// </summary>
	protected virtual float getDamageModifier()
	{
		return dmgModifier;
	}

	/// <summary>
	/// Instantiate the bullets used by this weapon at each attack.
	/// </summary>
	protected virtual void createBullet()
	{

		// The distance is measured here, so every bullet of a volley uses the distance at fire
		// time, even after its delay.
		for (int i = 0; i < _nrOfBullets; i++)
		{
			// With fireWithDelay each bullet waits a random 0 to firerate/2 seconds, e.g. up to
			// 0.25 s at firerate 0.5.
			float rndForDelay = _specs.fireWithDelay ? Random.Range(0.0f, _specs.firerate / 2) : 0;
			StartCoroutine(createSingleBullet(getDistanceToTarget(), i, rndForDelay));
		}
	}

	protected IEnumerator createSingleBullet(float distance, int i, float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		// After the delay the target may be gone, and in that case this aims forward again.
		setForwardTargetIfNull();
		// Advances the round-robin spawn before the bullet is placed.
		findBulletSpawnPosition();

		GameObject bullet = ListConfig<WeaponSpecs, WeaponIds>.getFromPool(_specs.id);

		setSpawnPositionToBullet(distance, bullet);

		bullet.SetActive(true);

		float dmg = getDamage();
		DamageType type = _specs.damageType;

		dmg *= getDamageModifier();

		if (_specs.heatedDamageMultiplier != null && isOverheatSystemAvaible)
		{
			// Curve read at the heat ratio, e.g. temperature 30 of 60 reads it at 0.5.
			float val = _specs.heatedDamageMultiplier.GetValue((_overheatHandler.WeaponTemperature / _overheatHandler.OverheatWeaponTemperature));
			dmg *= val;
		}

		BulletHandler bh = SpawnedEnemyHandlerBullet(dmg, _bulletForce, bullet, type, i, _specs.id);
		bh.fireRate = _specs.firerate;

		if (isOverheatSystemAvaible)
		{
			AddOverheatColorToBullet(bh);
			AddScaleToBullet(bh);
		}

		// Friendly bullets with straight-line movement get the weapon range as their max range.
		if (bh.type == HealthType.TYPE_FRIENDLY && bh.MovementHandler is LinearMovementHandler)
		{
			bh.MaxRange = _specs.range;
		}

		bh.isDamageFromGear = isDamageFromGear;

		// Target priority: barrel direction, then the stored world point, then the target object
		// for shooters not named Player, then the player hook.
		if (shootForward && _targetCollider)
		{
			// Point along the barrel's forward axis, at the same distance as the target's collider
			// center.
			Vector3 point = rotatedTransform.position + (rotatedTransform.forward * (_targetCollider.bounds.center - rotatedTransform.position).magnitude);
			// We set the "bullet target" level with the player, not all the way down to the ground
			point.y = _targetCollider.bounds.center.y;
			bh.setTarget(point);
		}

		else if (_attackTargetPosition != Vector3.zero)
		{
			Vector3 point = _attackTargetPosition;

			if (_nrOfBullets > 1)
			{
				Vector3 rotationVector;
				// Shotguns scale each bullet's share of the fan by a random 0.5 to 1.5.
				float rnd = _specs.id.Equals(WeaponIds.SHOTGUN) ? Random.Range(0.5f, 1.5f) : 1;
				rotationVector = getRotatedVectorWithSpread(i, _nrOfBullets, rnd);

				// The rotation vector points backwards, so subtracting it gives a point 10 units
				// ahead, turned by the spread angle and kept at the target's height.
				point = transform.position - rotationVector;
				point.y = _attackTargetPosition.y;
			}
			else if (_specs.id.Equals(WeaponIds.MACHINE_GUN))
			{
				Vector3 rotationVector;
				// Single machine-gun bullets deviate by a random -1 to 1 times the spread angle.
				float rnd = Random.Range(-1f, 1);
				rotationVector = getRotatedVectorWithSpread(i, _nrOfBullets, rnd);

				point = transform.position - rotationVector;
				point.y = _attackTargetPosition.y;
			}
			bh.setTarget(point);

		}
		else if (!gameObject.name.Contains("Player"))
		{
			bh.setTarget(_attackTarget);
		}
		else
		{
			// Objects whose name contains Player defer to this hook, which is empty here.
			SetTargetForPlayerShoot(bh, i, _nrOfBullets);
		}

		// Skip local clips if using with overheat system
		if (!isOverheatSystemAvaible)
			_ammo--;
		else
		{
			// Each shot adds heat instead of using ammo.
			checkOverheat();
		}

		//attack callback
		if (attackCallback != null)
		{
			attackCallback();
		}

		// The flash plays only when an instance exists and its on-time is positive.
		if (_isWeaponWithMuzzleFlash && (_weaponMuzzleFlash != null) && _weaponMuzzleFlashTime > 0)
			turnOnMuzzleFlashShootEffect();
	}

	private void AddOverheatColorToBullet(BulletHandler bh)
	{
		if (_specs.heatedColorGradient != null)
		{
			float normalizedTemperature = _overheatHandler.WeaponTemperature / _overheatHandler.OverheatWeaponTemperature;
			if (bh.RootParticleSystem != null)
			{
				bh.RootParticleSystem.startColor = _specs.heatedColorGradient.Evaluate(normalizedTemperature);
			}

			if (bh.ChildParticleSystem != null)
			{
				// Child particles show only above half the overheat temperature and are switched
				// off otherwise, since a pooled bullet keeps that state from earlier use.
				if (normalizedTemperature > 0.5f)
				{
					bh.ChildParticleSystem.gameObject.SetActive(true);
				}
				else
				{
					bh.ChildParticleSystem.gameObject.SetActive(false);
				}
			}
		}
	}

	private void AddScaleToBullet(BulletHandler bh)
	{
		if (_specs.heatedScale != null)
		{
			float normalizedTemperature = _overheatHandler.WeaponTemperature / _overheatHandler.OverheatWeaponTemperature;
			if (bh != null)
			{
				// Scale is startScale times (curve + 1), so a curve value of 0 keeps it and 0.5
				// gives 1.5 times; starting from startScale keeps growth from building up across
				// reuses.
				bh.transform.localScale = (bh.startScale) * (_specs.heatedScale.GetValue(normalizedTemperature) + 1);
			}
		}
	}

	protected Vector3 getRotatedVectorWithSpread(int nrOfBullet, int _nrOfBullets, float randomSpread = 1)
	{
		float spreadRotation = 0;

		if (_spreadOfFire != null)
		{
			if (_nrOfBullets > 1)
			{
				// Fans bullets around forward: spread 10 with 3 bullets and factor 1 gives -10, 0
				// and 10 degrees for bullets 0, 1 and 2.
				spreadRotation = (randomSpread * nrOfBullet * _spreadOfFire.GetValue(currentAttackDuration)) - ((_nrOfBullets - 1) * _spreadOfFire.GetValue(currentAttackDuration) * 0.5f);
			}
			else
			{
				spreadRotation = _spreadOfFire.GetValue(currentAttackDuration) * randomSpread;
			}
		}

		// The returned vector is -forward * 10, turned about the Y axis by the angle.
		Vector3 relativePointRotated = Quaternion.Euler(0, spreadRotation, 0) * (transform.position - (transform.position + transform.forward * 10));

		return relativePointRotated;
	}

	private void checkOverheat()
	{
		_overheatHandler.SetNewWeaponTemperature();
		if (_overheatHandler.CoolingIndicator)
		{
			_overheatHandler.CoolingIndicator.fillAmount = Mathf.Clamp((_overheatHandler.WeaponTemperature / _overheatHandler.OverheatWeaponTemperature), 0, 1);
		}

		// Reaching the limit sets IsOverheat, which makes delayedAttack skip firing.
		if (_overheatHandler.WeaponTemperature >= _overheatHandler.OverheatWeaponTemperature)
		{
			_overheatHandler.IsOverheat = true;
		}
	}

	private void findBulletSpawnPosition()
	{
		// Alternate between our bullet spawns
		if (bulletSpawns.Length > 0)
		{
			// Overwrites bulletSpawn, so placement and the flash use the chosen spawn; with 3
			// spawns the order is 0, 1, 2, 0, and an empty array leaves bulletSpawn as set.
			bulletSpawn = bulletSpawns[_bulletSpawnIndex];
			if (_isWeaponWithMuzzleFlash)
			{
				_weaponMuzzleFlash.transform.position = bulletSpawn.position;
			}

			_bulletSpawnIndex++;
			if (_bulletSpawnIndex > bulletSpawns.Length - 1)
			{
				_bulletSpawnIndex = 0;
			}
		}
	}

	protected float getDistanceToTarget()
	{
		float distance;
		if (_attackTarget)
		{
			distance = Vector3.Distance(transform.position, _attackTarget.GetComponent<Collider>().bounds.center);
		}
		else
		{
			// -1 marks no target for setSpawnPositionToBullet.
			distance = -1;
		}
		return distance;
	}

	private void setSpawnPositionToBullet(float distance, GameObject bullet)
	{
		if (_specs.id != WeaponIds.FLAMETHROWER)
		{
			// Targets closer than 3 units use the short spawn when one is set; far targets, no
			// target and no short spawn use the normal spawn, or one unit ahead without it.
			if (distance >= 3 || bulletSpawnShort == null || distance == -1)
			{
				bullet.transform.position = bulletSpawn == null ? transform.position + transform.forward : bulletSpawn.position;
			}
			else
			{
				bullet.transform.position = bulletSpawnShort == null ? transform.position + transform.forward : bulletSpawnShort.position;
			}
		}
		else
		{
			// The flamethrower starts one unit behind its spawn point.
			bullet.transform.position = bulletSpawn.position - transform.forward;
		}
		bullet.transform.localRotation = Quaternion.Euler(Vector3.zero);
	}

	protected virtual BulletHandler SpawnedEnemyHandlerBullet(float dmg, float bulletForce, GameObject bullet, DamageType type, int number = 0, WeaponIds bulletWeaponId = WeaponIds.NOT_SET)
	{
		// Virtual step that sets up the pooled bullet with speed, force, damage, type, this object
		// and the bullet's index in its volley.
		BulletHandler bh = bullet.GetComponent<BulletHandler>();

		bh.init(
			_specs.projectileSpeed,
			bulletForce,
			dmg,
			type,
			gameObject,
			number,
			WeaponIds.NOT_SET,
			false
		);

		return bh;
	}

	protected virtual void SetTargetForPlayerShoot(BulletHandler bh, int nrOfBullet, int _nrOfBullets)
	{

	}

	/// <summary>
	/// Weapons MUST use muzzle flash by weapon particle style!
	/// </summary>
	private void turnOnMuzzleFlashShootEffect()
	{
		_weaponMuzzleFlash.SetActive(true);
		StartCoroutine(hideMuzzleFlash());
	}

	private IEnumerator hideMuzzleFlash()
	{
		yield return new WaitForSeconds(_weaponMuzzleFlashTime);
		_weaponMuzzleFlash.SetActive(false);
	}

	public override IEnumerator delayedAttack()
	{
		// The ammo check runs after the contact delay, so it sees the state at the moment of
		// firing.
		yield return new WaitForSeconds(_contactDelay);
		if (!isOverheatSystemAvaible)
		{
			// An empty clip starts a reload instead of firing; with clipSize 0 this branch never
			// fires, so firing continues.
			if (_ammo <= 0 && _specs.clipSize > 0)
			{
				if (!_isReloading)
				{
					startReload();
				}
			}
			else
			{
				setForwardTargetIfNull();
				createBullet();
				if (!_isAttackStarted) attackStarted();
			}
		}
		else
		{
			// Overheat mode ignores ammo and only refuses to fire while IsOverheat is set.
			if (!_overheatHandler.IsOverheat)
			{
				setForwardTargetIfNull();

				createBullet();
				if (!_isAttackStarted) attackStarted();
			}
		}
	}

	protected void setForwardTargetIfNull()
	{
		if (_attackTarget == null)
		{
			// Aims at the point getRange() units ahead, stored through setTarget(Vector3).
			Vector3 forwardTarget = transform.position + transform.forward * getRange();
			setTarget(forwardTarget);
		}
	}
}
