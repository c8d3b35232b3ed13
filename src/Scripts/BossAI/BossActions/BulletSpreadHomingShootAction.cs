/*
 * A boss action that fires one fan of BulletsCount bullets toward the target and ends after the
 * end of that frame. Each bullet flies straight at first. A
 * SwitchFromLinearToHomingMovementHandlerAfterTime component then switches it to homing on the
 * target after a random delay between PreHomingTimeMin and PreHomingTimeMax, using the Homing
 * settings. ActionSound plays as soon as the action starts.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletSpreadHomingShootAction")]
public class BulletSpreadHomingShootAction : BossAction {
	public int BulletsCount = 6;
	public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;
	public float BulletsSpeed = 6;
	public float AngularSpread = 45;
	public float BulletSpawnDistance = 4;
	public float BulletDamage = 6;

	[Header("Homing Settings")]
	public float PreHomingTimeMin = 2.0f;
	public float PreHomingTimeMax = 4.0f;
	public float HomingBulletsSpeed = 6;
	public float HomingBulletAngularSpeed = 45;
	public float HomingBulletMaxHomingAngle = 90;


	[Header("Other Settings")]
	public SoundIds ActionSound = SoundIds.SOUND_NONE;

	Coroutine bulletShootCoroutine;

	float scaledBulletDamage;

	private void generateSpreadBulletsPattern(GameObject parent, GameObject target, int count) {
		if (target == null) {
			// With no target the direction is zero, and its normalized form is zero, so every
			// bullet spawns at the boss's x and z at height 0.5.
			target = parent;
		}

		for (int i = 0; i < count; i++) {
			GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);

			bullet.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, parent.gameObject, 0, WeaponIds.NOT_SET, false);

			// Angles are centred on the aim line. With count 6 and spread 45 they run from -112.5
			// to 112.5 in steps of 45; count 1 gives 0.
			float angle = i * AngularSpread - (count - 1) * AngularSpread * 0.5f;
			Vector3 currentTargetDirection = Quaternion.Euler(0, angle, 0) * (target.transform.position - parent.transform.position);
			// Rotating about y keeps the direction's height, so this point is at the target's
			// height plus 0.5. The spawn sits BulletSpawnDistance out at height 0.5, so the path
			// is level when the target is at y 0.
			Vector3 currentTargetPosition = parent.transform.position + currentTargetDirection + Vector3.up * 0.5f;
			Vector3 bulletPosition = parent.transform.position + currentTargetDirection.normalized * BulletSpawnDistance;
			bulletPosition.y = 0.5f;
			bullet.transform.position = bulletPosition;

			MovementHandler handler = bullet.GetComponent<MovementHandler>();

			if (handler) {
				handler.setTarget(currentTargetPosition);
			}

			// The float overload of Random.Range can return either bound, so each bullet switches
			// at its own time within the range.
			float preHomingSeconds = Random.Range(PreHomingTimeMin, PreHomingTimeMax);

			SwitchFromLinearToHomingMovementHandlerAfterTime switcher = bullet.AddComponent<SwitchFromLinearToHomingMovementHandlerAfterTime>();
			switcher.SwitchTime = preHomingSeconds;
			switcher.BulletsSpeedToSet = HomingBulletsSpeed;
			switcher.AngularSpeedToSet = HomingBulletAngularSpeed;
			switcher.MaxHomingAngleToSet = HomingBulletMaxHomingAngle;
			switcher.TargetToSwitchTo = target;
		}
	}

	public override void Initialize() {
		createPool(ProjectileId);
	}

	public override void StartAction(GameObject parent, GameObject target=null) {
		scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
		bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));

		if (ActionSound != SoundIds.SOUND_NONE) {
			AudioManager.Instance.playSound(ActionSound);
		}
	}

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		generateSpreadBulletsPattern(parent, target, BulletsCount);

		yield return CoroutineUtils.General.WaitForEndOfFrame;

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
