/*
 * A boss action that sweeps BulletsCount bullets from the boss's EyesLaser bone back and forth
 * across an arc of AngularSpread degrees, over about BulletsShootTime seconds. The arc is aimed at
 * where the target stood when the action began. The coroutine sets EyesShootOn, waits, and spawns
 * bullets on a per-frame timer with speeds falling from BulletsSpeedMax to BulletsSpeedMin. It
 * then sets EyesShootOff and ends. StartAction fills animator, and looks up eyesBone while it is
 * still null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletsBackForthSpreadAction")]
public class BulletsBackForthSpreadAction : BossAction {
	public int BulletsCount = 16;
	public float BulletsShootTime = 4;
	public PoolIds ProjectileId = PoolIds.POOLED_SMALL_BULLET;
	public float BulletsSpeedMin = 2.5f;
	public float BulletsSpeedMax = 4;
	public float AngularSpread = 30;
	public float BulletsAngleDifference = 5;
	public float BulletSpawnDistance = 0.2f;
	public float BulletDamage = 6;
	public bool AlternateDirection = true;

	/// <summary>
	/// Holds the realtime of the last bullet that passed the MinimumBulletSoundDelayTime gate; -1
	/// means no bullet has passed yet.
	/// </summary>
	private float LastBulletTime = -1;
	private float MinimumBulletSoundDelayTime = 0.2f;
	private Coroutine bulletShootCoroutine;

	float scaledBulletDamage;

	Animator animator;
	Transform eyesBone;

	private void createBullet(GameObject parent, Vector3 initialTargetPosition, float angle, float speed) {
		GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
		bullet.GetComponent<BulletHandler>().init(speed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, parent.gameObject, 0, WeaponIds.NOT_SET, false);

		Vector3 currentTargetDirection = Quaternion.Euler(0, angle, 0) * (initialTargetPosition - parent.transform.position);
		Vector3 currentTargetPosition = parent.transform.position + currentTargetDirection + Vector3.up * 0.5f;
		Vector3 bulletPosition = eyesBone.position + currentTargetDirection.normalized * BulletSpawnDistance;
		bullet.transform.position = bulletPosition;

		MovementHandler handler = bullet.GetComponent<MovementHandler>();

		if (handler) {
			handler.setTarget(currentTargetPosition);
		}

		// The gate uses realtime, so time scale does not affect it. The first bullet is let
		// through by treating its gap as exactly the minimum.
		float bulletSoundTimeDelta = Time.realtimeSinceStartup - LastBulletTime;

		if (LastBulletTime == -1) {
			bulletSoundTimeDelta = MinimumBulletSoundDelayTime;
		}

		if (bulletSoundTimeDelta >= MinimumBulletSoundDelayTime) {
			LastBulletTime = Time.realtimeSinceStartup;
		}
	}

	public override void Initialize() {
		createPool(ProjectileId);
	}

	public override void StartAction(GameObject parent, GameObject target=null) {
		animator = parent.GetComponent<Animator>();
		scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
		bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));

		// This lookup runs after the coroutine has started, but the coroutine reaches its first
		// wait before any createBullet call, so eyesBone is set before it is used.
		if (eyesBone == null) {
			eyesBone = parent.transform.FindDeepChild("EyesLaser");
		}
	}

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		int shotBullets = 0;
		// Unlike the other actions, target must not be null here, and its position is read only
		// once.
		Vector3 initialTargetPosition = target.transform.position;
		float currentAngle = -AngularSpread / 2.0f;
		// With the defaults (16 bullets, 4 s, speeds 2.5 to 4), bullets fire every 0.25 s and
		// speed drops by 0.1 per bullet: 4.0, 3.9, and so on down to 2.5.
		float bulletShotInterval = BulletsShootTime / BulletsCount;
		float currentTime = 0;
		float direction = 1;
		float speedIncrement = (BulletsSpeedMax - BulletsSpeedMin) / (BulletsCount - 1);

		animator.SetTrigger("EyesShootOn");
		yield return CoroutineUtils.General.WaitFor500Ms;

		while (shotBullets < BulletsCount) {
			currentTime += Time.deltaTime;

			if (currentTime > bulletShotInterval) {
				// This ensures the maximum number of bullets for the slowest Update delay
				int bulletsToSpawnThisFrame = (int)(currentTime / bulletShotInterval);
				// Additional time is removed
				currentTime %= bulletShotInterval;

				// A frame of 0.6 s with a 0.25 s interval spawns 2 bullets and carries 0.1 s over.
				// The test is strict, so an exact 0.25 s waits one more frame.
				for (int i = 0; i < bulletsToSpawnThisFrame; i++) {
					float bulletSpeed = BulletsSpeedMax - shotBullets * speedIncrement;
					createBullet(parent, initialTargetPosition, currentAngle, bulletSpeed);

					shotBullets++;
					currentAngle += BulletsAngleDifference * direction;

					// The single | evaluates both sides but gives the same result as ||. With
					// spread 30 and step 5, the angles run -15, -10 and so on to 15. The next step
					// overshoots to 20, flips direction and moves back half a step, so the sweep
					// continues 17.5, 12.5 and so on down to -12.5, then -15 and up again.
					if (AlternateDirection && (currentAngle > AngularSpread / 2.0f | currentAngle < -AngularSpread / 2.0f)) {
						direction *= -1;

						if (currentAngle < 0) {
							currentAngle += BulletsAngleDifference / 2.0f;
						} else {
							currentAngle -= BulletsAngleDifference / 2.0f;
						}
					}
				}
			}

			yield return CoroutineUtils.General.WaitForEndOfFrame;
		}

		animator.SetTrigger("EyesShootOff");
		callActionEnded();
	}

	public override void AnimationEvent(string param) {
		
	}

	public override void StopAction() {
		if (bulletShootCoroutine != null) {
			LevelController.Instance.StopCoroutine(bulletShootCoroutine);
		}
	}

}
