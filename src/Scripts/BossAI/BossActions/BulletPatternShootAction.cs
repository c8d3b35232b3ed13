/*
 * A boss action that fires NumberOfShots volleys of bullets, each laid out as a regular polygon
 * around the boss, waits ShootInterval after each volley, and then ends. Each volley is grouped
 * under a new BulletsParent, whose TimedDestroy is set to 10 seconds with the pool container as
 * its TargetParent. The group either follows the boss (StickToParent), moves as one toward a point
 * between the target's predicted and current position, or stays in place. An extra RotationParent
 * can spin it. scaledBulletDamage is set in StartAction and read while bullets are built.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BulletPatternShootAction")]
public class BulletPatternShootAction : BossAction {
	public int PatternBulletsCount = 3;
	public float PatternRadius = 3;
	public int PatternSidesCount = 3;
	public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;
	public int NumberOfShots = 4;
	public float BulletsSpeed = 6;
	public float ShootInterval = 1;
	public float BulletDamage = 6;
	public float PatternStartingAngle = 0;
	public bool StickToParent = false;

	public float PatternRotationSpeed = 0;

	GameObject bulletsPoolParent;
	Coroutine bulletShootCoroutine;

	float scaledBulletDamage;

	List<GameObject> bulletsStickedToParent;

	/// <summary>
	/// The polygon comes from BulletPatternsGenerator at the boss position. A null target falls
	/// back to the boss itself, which gives a zero direction; Vector3.Angle returns 0 for that, so
	/// only PatternStartingAngle applies.
	/// </summary>
	private List<GameObject> generateRegularPolygonBulletsPattern(GameObject parent, GameObject target = null) {
		if (target == null) {
			target = parent;
		}

		// Vector3.Angle is unsigned (0 to 180), so targets at the same angle to the left or right
		// of forward give the same rotation.
		float rotationAngle = PatternStartingAngle + Vector3.Angle(target.transform.position - parent.transform.position, Vector3.forward);

		List<GameObject> bullets = BulletPatternsGenerator.GenerateRegularPolygonBulletsPattern(
			parent.transform.position,
			PatternRadius,
			PatternSidesCount,
			PatternBulletsCount,
			rotationAngle,
			ProjectileId);

		for(int i = 0; i < bullets.Count; i++) {
			BulletHandler handler = bullets[i].GetComponent<BulletHandler>();

			// Each bullet gets 0 as its first argument, the slot that other actions fill with
			// bullet speed, so any motion comes from components added to the parent objects below.
			handler.init(
				0,
				0,
				scaledBulletDamage,
				DamageType.TYPE_DEFAULT,
				parent.gameObject,
				0,
				WeaponIds.NOT_SET,
				false
			);

			// maxLife matches the 10-second TimedDestroy set on the group.
			handler.maxLife = 10;
		}

		return bullets;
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

		for (int shotIndex = 0; shotIndex < NumberOfShots; shotIndex++) {
			List<GameObject> bullets = generateRegularPolygonBulletsPattern(parent, target);

			GameObject bulletsParent = new GameObject("BulletsParent");
			bulletsParent.transform.position = parent.transform.position;
			// This rotation aims at the player, not at target. Rotate runs before the bullets are
			// reparented with worldPositionStays true, so it turns the group without moving
			// bullets already placed.
			float rotation = Vector3.Angle(LevelController.Instance.player.transform.position - parent.transform.position, Vector3.forward);
			bulletsParent.transform.Rotate(Vector3.up, rotation);

			if (bulletsPoolParent == null) {
				// GameObject.Find runs only while the cached field is null; the result is kept in
				// this asset across uses.
				bulletsPoolParent = GameObject.Find("PoolContainer_PoolIds");
			}

			TimedDestroy timedDestroy = bulletsParent.AddComponent<TimedDestroy>();
			timedDestroy.DestroyDelay = 10f;
			timedDestroy.TargetParent = bulletsPoolParent;

			for (int i = 0; i < bullets.Count; i++) {
				bullets[i].transform.SetParent(bulletsParent.transform, true);
			}

			// StickToParent takes priority over BulletsSpeed, so a following group never gets a
			// LinearMovementHandler. Only the latest volley is kept in bulletsStickedToParent, and
			// the death callback is registered again on every volley.
			if (StickToParent) {
				FollowObjectPosition follow = bulletsParent.AddComponent<FollowObjectPosition>();
				follow.TargetTransform = parent.transform;

				if (bulletsStickedToParent == null) {
					bulletsStickedToParent = new List<GameObject>(bullets);
				}
				else {
					bulletsStickedToParent.Clear();
					bulletsStickedToParent.AddRange(bullets);
				}

				parent.GetComponent<HealthHandler>().addOnDeathCallback(destroyBulletsStickedToParent);
			}
			else if (BulletsSpeed > 0) {
				// The intercept treats the shooter as still (zero velocity). The random blend
				// picks any point from the predicted spot (0) to the current one (1); for example,
				// 0.5 aims halfway between them.
				GameObject aimTarget = target != null ? target : LevelController.Instance.player;
				MovementHandler handler = aimTarget.GetComponent<MovementHandler>();
				Vector3 predictedPosition = ShootInterception.FirstOrderIntercept(parent.transform.position, Vector3.zero, BulletsSpeed, aimTarget.transform.position, handler.speed * handler.getDirectionVector());
				Vector3 actualTargetPosition = aimTarget.transform.position;
				Vector3 newTargetPosition = Vector3.Lerp(predictedPosition, actualTargetPosition, Random.Range(0f, 1f));

				LinearMovementHandler linear = bulletsParent.AddComponent<LinearMovementHandler>();
				linear.speed = BulletsSpeed;
				linear.setTarget(newTargetPosition);
			}

			// Mathf.Abs lets a negative speed spin the other way. RotationParent sits inside
			// BulletsParent, so the spin combines with the group's movement or following.
			if (Mathf.Abs(PatternRotationSpeed) > 0) {
				GameObject rotationParent = new GameObject("RotationParent");
				rotationParent.transform.position = parent.transform.position;
				rotationParent.transform.SetParent(bulletsParent.transform, true);

				for (int i = 0; i < bullets.Count; i++) {
					bullets[i].transform.SetParent(rotationParent.transform, true);
				}

				CFX2_AutoRotate rotationComponent = rotationParent.AddComponent<CFX2_AutoRotate>();
				rotationComponent.speed = new Vector3(0, PatternRotationSpeed, 0);
			}

			yield return WFS;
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

	/// <summary>
	/// When the boss dies, this lowers maxLife to 1 for each bullet of the last tracked volley
	/// instead of removing the bullets directly.
	/// </summary>
	void destroyBulletsStickedToParent () {
		if (bulletsStickedToParent != null) {
			for (int i = 0; i < bulletsStickedToParent.Count; i++) {
				BulletHandler handler = bulletsStickedToParent[i].GetComponent<BulletHandler>();

				handler.maxLife = 1;
			}
		}
	}

}
