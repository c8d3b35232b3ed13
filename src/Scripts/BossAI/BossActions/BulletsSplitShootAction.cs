/*
 * A boss action that fires a fan of splitting bullets at the target and, every SplitInterval
 * seconds, replaces each still-active bullet with a new fan fired along that bullet's heading.
 * PatternBulletsCount[0] sizes the first fan, and each later entry sets the fan size for one split
 * generation; {3, 2} gives 3 bullets that each become 2 after one interval. Only the first fan
 * uses SplittingProjectileId; every split creates ProjectileId bullets, which split again if more
 * entries follow. The coroutine is not stored, so StopAction leaves it running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletsSplitShootAction")]
public class BulletsSplitShootAction : BossAction {
	public int[] PatternBulletsCount = new int[] { 3 };
	public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;
	public PoolIds SplittingProjectileId = PoolIds.POOLED_SPLIT_BULLET;
	public float BulletsSpeed = 6;
	public float SplitInterval = 2;
	public float AngularSpread = 15;
	public float BulletSpawnDistance = 4;
	public float BulletDamage = 6;

	float scaledBulletDamage;

	/// <summary>
	/// Children start at the old bullet's position, keep its owner, and head one unit out along its
	/// forward, turned by the fan angle. Count 2 with spread 15 gives -7.5 and 7.5.
	/// </summary>
	private List<GameObject> generateSpreadBulletsPattern(GameObject oldBullet, int count, PoolIds bulletType) {
		List<GameObject> bulletsSpawned = new List<GameObject>();

		for (int i = 0; i < count; i++) {
			GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(bulletType);
			bullet.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, oldBullet.GetComponent<BulletHandler>().getOwner(), 0, WeaponIds.NOT_SET, false);

			float angle = i * AngularSpread - (count - 1) * AngularSpread * 0.5f;
			Vector3 currentTargetDirection = Quaternion.Euler(0, angle, 0) * oldBullet.transform.forward;
			Vector3 currentTargetPosition = oldBullet.transform.position + currentTargetDirection;
			bullet.transform.position = oldBullet.transform.position;

			MovementHandler handler = bullet.GetComponent<MovementHandler>();

			if (handler) {
				handler.setTarget(currentTargetPosition);
			}

			bulletsSpawned.Add(bullet);
		}

		return bulletsSpawned;
	}

	/// <summary>
	/// Fires from the boss toward the target: spawns BulletSpawnDistance out at height 0.5 and aims
	/// one boss-to-target distance away.
	/// </summary>
	private List<GameObject> generateSpreadBulletsPattern(GameObject parent, GameObject target, int count, PoolIds bulletType) {
		if (target == null) {
			target = parent;
		}

		List<GameObject> bulletsSpawned = new List<GameObject>();

		for (int i = 0; i < count; i++) {
			GameObject bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(bulletType);
			bullet.GetComponent<BulletHandler>().init(BulletsSpeed, 0, scaledBulletDamage, DamageType.TYPE_DEFAULT, parent.gameObject, 0, WeaponIds.NOT_SET, false);

			float angle = i * AngularSpread - (count - 1) * AngularSpread * 0.5f;
			Vector3 currentTargetDirection = Quaternion.Euler(0, angle, 0) * (target.transform.position - parent.transform.position);
			Vector3 currentTargetPosition = parent.transform.position + currentTargetDirection + Vector3.up * 0.5f;
			Vector3 bulletPosition = parent.transform.position + currentTargetDirection.normalized * BulletSpawnDistance;
			bulletPosition.y = 0.5f;
			bullet.transform.position = bulletPosition;

			MovementHandler handler = bullet.GetComponent<MovementHandler>();

			if (handler) {
				handler.setTarget(currentTargetPosition);
			}

			bulletsSpawned.Add(bullet);
		}

		return bulletsSpawned;
	}

	public override void Initialize() {
		// Both pools are needed because the first fan and later generations use different ids.
		createPool(ProjectileId);
		createPool(SplittingProjectileId);
	}

	public override void StartAction(GameObject parent, GameObject target=null) {
		scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
		LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
	}

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		WaitForSeconds splitIntervalWait = new WaitForSeconds(SplitInterval);
		// PatternBulletsCount needs at least one entry, since index 0 is read before the loop.
		List<GameObject> bulletsSpawned = generateSpreadBulletsPattern(parent, target, PatternBulletsCount[0], SplittingProjectileId);

		for (int i = 1; i < PatternBulletsCount.Length; i++) {
			yield return splitIntervalWait;

			List<GameObject> newBullets = new List<GameObject>();
			for (int j = 0; j < bulletsSpawned.Count; j++) {
				// A bullet that is already inactive when the interval ends produces no children,
				// so each generation can be smaller than its fan size suggests.
				if (bulletsSpawned[j].activeSelf) {
					bulletsSpawned[j].SetActive(false);
					List<GameObject> tmpBullets = generateSpreadBulletsPattern(bulletsSpawned[j], PatternBulletsCount[i], ProjectileId);
					newBullets.AddRange(tmpBullets);
				}
			}

			// Only the new children are split in the next round; the deactivated parents are
			// dropped from the list.
			bulletsSpawned = newBullets;
		}

		// The action ends right after the last split, without waiting another interval.
		callActionEnded();
	}

	public override void AnimationEvent(string param) {
	}

	public override void StopAction() {
	}

}
