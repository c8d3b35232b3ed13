/*
 * Adds a ranged lava attack to the golem's melee AI. Five times a second it checks whether the
 * attack target lies between the min and max distance and the cooldown is over. If so, it disables
 * and clears the movement and attack handlers, plays the lava animation, faces the target and
 * fires a pooled bullet 0.65 s later. Base AI updates are skipped until the animation duration has
 * passed since the last lava attack. It also detects the start of each melee attack and shows a
 * melee effect after a delay.
 */
using UnityEngine;
using System.Collections;

public class LavaGolemAI : AIHandler {

	[Header("Melee Attack")]
	public GameObject meleeAttackFx;
	public float meleeAttackFxDelay = 0.75f;

	[Header("Ranged Attack")]
	public WeaponIds lavaAttackWeaponId;
	public float lavaAttackMinDistance = 4.5f;

	public float lavaAttackMaxDistance = 12.0f;
	public float lavaAttackDelay = 3.0f;
	public float lavaAttackAimationDuration = 1.0f;
	public AnimationClip lavaAttackAnimation;
	public Transform lavaAttackSpawn;
	public SoundIds RangeAttackSoundId = SoundIds.SOUND_NONE;
	public float RangeAttackSoundDelay;
	[Range (0,1)]
	public float RangeAttackSoundProbability = 1.0f;
	float _lavaAttackCheckTimestamp;
	/// <summary>
	/// This timestamp drives both the cooldown (plus lavaAttackDelay) and the pause of base updates
	/// (plus lavaAttackAimationDuration). At zero, no lava attack fires before lavaAttackDelay
	/// seconds of game time.
	/// </summary>
	float _lavaAttackTimestamp;
	bool _meleeAttackFxSpawned;
	float _meleeAttackFxDistance;
	WeaponSpecs _weaponSpecs;

	protected override void Start() {
		base.Start();
		_weaponSpecs = ListConfig<WeaponSpecs,WeaponIds>.getSpecs(lavaAttackWeaponId);
		// The pool size is set back to its initial size before the pool is filled from the specs.
		_weaponSpecs.poolSize = _weaponSpecs.initialPoolSize;
		ListConfig<WeaponSpecs,WeaponIds>.AddNewElementsToPool(_weaponSpecs);
		// The offset is measured before reparenting. The effect keeps its starting distance in
		// front of the golem but no longer follows the golem's transform.
		_meleeAttackFxDistance = Vector3.Distance (meleeAttackFx.transform.position, transform.position);
		meleeAttackFx.transform.parent = transform.parent;
	}

	protected override void Update() {

		if (!_lockInternalState && Time.time >= _lavaAttackCheckTimestamp) {
			_lavaAttackCheckTimestamp = Time.time + 0.2f;//5 updates per second

			GameObject target = _attackHandler.getTarget ();
			// The check is skipped while a melee attack is running, so a lava attack never starts
			// mid-swing.
			if (target && Time.time >= _lavaAttackTimestamp + lavaAttackDelay && !_attackHandler.isAttacking()) {
				float sqrDist = (target.transform.position - transform.position).sqrMagnitude;
				// Squared distances avoid a square root. With the defaults, 4.5 to 12 units means
				// 20.25 <= sqrDist <= 144.
				if (sqrDist >= (lavaAttackMinDistance*lavaAttackMinDistance) && sqrDist <= (lavaAttackMaxDistance*lavaAttackMaxDistance)) {
                    //Setting timestamp before calling the coroutine
                    _lavaAttackTimestamp = Time.time;
					if (_movementHandler) {
						_movementHandler.enabled = false;
						_movementHandler.setTarget (null);
					}
					if (_attackHandler) {
						_attackHandler.enabled = false;
						_attackHandler.StopAllCoroutines();
						_attackHandler.setTarget (null);
					}
					_animation.Play (lavaAttackAnimation.name);
					StartCoroutine (spawnBullet (target));
					transform.LookAt (target.transform);
				}
			}
		}
		// Until the animation duration has passed since the last lava attack, base AI updates do
		// not run and the golem stays in the lava animation.
		if (Time.time >= _lavaAttackTimestamp + lavaAttackAimationDuration) {
			base.Update ();
			//Check when melee attack starts, start melee vfx coroutine
			if (_meleeAttackFxSpawned && !_attackHandler.isAttacking ()) {
				_meleeAttackFxSpawned = false;
			}
			if (!_meleeAttackFxSpawned && _attackHandler.isAttacking ()) {
				_meleeAttackFxSpawned = true;
				StartCoroutine (spawnMeleeAttackFx ());
			}
		}
	}

	public override void reset() {
		base.reset ();
		// A check can run at once after reuse, but the cooldown counts from time zero again.
		_lavaAttackCheckTimestamp = 0;
		_lavaAttackTimestamp = 0;
		meleeAttackFx.SetActive (false);
	}

	IEnumerator spawnMeleeAttackFx() {
		yield return new WaitForSeconds (meleeAttackFxDelay);
		meleeAttackFx.transform.position = transform.position + (transform.forward * _meleeAttackFxDistance);
		meleeAttackFx.SetActive (true);
	}

	IEnumerator spawnBullet(GameObject target) {
		// The target's position is read after the wait, so the bullet aims where the target is at
		// that moment.
		yield return new WaitForSeconds (0.65f);
		GameObject bullet = ListConfig<WeaponSpecs,WeaponIds>.getFromPool(lavaAttackWeaponId);
		bullet.transform.position = lavaAttackSpawn.position;
		bullet.SetActive(true);
		BulletHandler bh = bullet.GetComponent<BulletHandler> ();
		// Base weapon damage is scaled by the attack handler's modifier; for example 40 * 1.25 =
		// 50.
		float damage = _weaponSpecs.damage * _attackHandler.dmgModifier;
		bh.init(_weaponSpecs.projectileSpeed, _weaponSpecs.bulletForce, damage, _weaponSpecs.damageType, this.gameObject, 0, WeaponIds.NOT_SET, false);
		bh.fireRate = lavaAttackDelay;
		Vector3 targetPosition = target.transform.position;
		Collider targetCollider = target.GetComponent<Collider>();
		if (targetCollider) {
			// Aims at the height of the collider's centre rather than the object's pivot.
			targetPosition.y = targetCollider.bounds.center.y;
		}
		bh.setTarget (targetPosition);
		if (RangeAttackSoundId != SoundIds.SOUND_NONE) {
			float SoundProb = Random.Range (0.0f, 1.0f);
			// Sound plays when a roll in [0,1] is at or below the probability, so 0.3 plays about
			// 30% of the time. The optional delay holds only the sound, not the bullet.
			if (SoundProb <= RangeAttackSoundProbability) {
				if (RangeAttackSoundDelay > 0) {
					yield return new WaitForSeconds (RangeAttackSoundDelay);
				}
				AudioManager.Instance.playSound (RangeAttackSoundId);
			}
		}
	}
}
