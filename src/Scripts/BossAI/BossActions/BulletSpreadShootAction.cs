/*
 * A boss action that fires one fan of bullets per entry of PatternBulletsCount, waiting
 * ShootInterval after each fan, then plays the optional sound and ends. Each fan is centred on the
 * boss-to-target line. Its bullets spawn BulletSpawnDistance from the boss at height 1 and head
 * toward a point one boss-to-target distance away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletSpreadShootAction")]
public class BulletSpreadShootAction : BossAction {
	/// <summary>
	/// Each entry is the bullet count of one volley, so {3, 5} fires 3 bullets and then 5. An empty
	/// array skips straight to the sound and the end.
	/// </summary>
	public int[] PatternBulletsCount = new int[] { 3 };
	public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;
	public float BulletsSpeed = 6;
	public float ShootInterval = 1;
	public float AngularSpread = 15;
	public float BulletSpawnDistance = 4;
	public float BulletDamage = 6;

	public SoundIds ActionSound = SoundIds.SOUND_NONE;

	Coroutine bulletShootCoroutine;

	float scaledBulletDamage;

	private void generateSpreadBulletsPattern(GameObject parent, GameObject target, int count) {
		// A null target gives a zero direction, so bullets spawn at the boss's x and z and have no
		// heading.
		if (target == null) {
			target = parent;
		}

		for (int i = 0; i < count; i++) {
			GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
			bullet.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, parent.gameObject, 0, WeaponIds.NOT_SET, false);

			// With count 3 and spread 15, the angles are -15, 0 and 15.
			float angle = i * AngularSpread - (count - 1) * AngularSpread * 0.5f;
			Vector3 currentTargetDirection = Quaternion.Euler(0, angle, 0) * (target.transform.position - parent.transform.position);
			Vector3 currentTargetPosition = parent.transform.position + currentTargetDirection + Vector3.up * 1f;
			Vector3 bulletPosition = parent.transform.position + currentTargetDirection.normalized * BulletSpawnDistance;
			bulletPosition.y = 1f;
			bullet.transform.position = bulletPosition;

			MovementHandler handler = bullet.GetComponent<MovementHandler>();

			if (handler) {
				handler.setTarget(currentTargetPosition);
			}
		}
	}

	public override void Initialize() {
		createPool(ProjectileId);
	}

	public override void StartAction(GameObject parent, GameObject target=null) {
		scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
		bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
	}

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		WaitForSeconds WFS = new WaitForSeconds(ShootInterval);

		for (int shotIndex = 0; shotIndex < PatternBulletsCount.Length; shotIndex++) {
			generateSpreadBulletsPattern(parent, target, PatternBulletsCount[shotIndex]);
			// The wait also follows the last volley, so the sound and the end come ShootInterval
			// after the final fan.
			yield return WFS;
		}

		if (ActionSound != SoundIds.SOUND_NONE) {
			AudioManager.Instance.playSound(ActionSound);
		}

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
