/*
 * Launches one pooled freezing projectile that homes on the target, then ends the action at once.
 * StartAction takes the projectile from the pool, sets its difficulty-scaled damage and freeze
 * duration, and places it ProjectileSpawnDistance along the line from the boss toward the target.
 * It then gives the projectile's HomingMovementHandler the target and speed, and adds that handler
 * first if the projectile lacks one. Because callActionEnded runs in the same call, the flight
 * outlives the action, and AnimationEvent and StopAction have nothing to do.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FreezingHomingProjectileAction")]
public class FreezingHomingProjectileAction : BossAction {
	HomingMovementHandler movementHandler;
	GameObject freezingProjectile;
	public PoolIds ProjectileId = PoolIds.POOLED_FREEZING_BULLET;
	[Tooltip("Freeze effect prefab")]
	public GameObject FreezeEffect;
    [Header("Projectile settings")]
	[Tooltip("Speed of a projectile")]
	public float ProjectileSpeed = 5.0f;
	[Tooltip("Damage of a projectile")]
	public float ProjectileDamage = 6.0f;
	[Tooltip("This means how far from pivot point of parent this projectile should spawn")]
	public float ProjectileSpawnDistance = 2.0f;
	[Tooltip("How long pioneer should be frozen")]
	public float FreezeDuration = 2.0f;
	public SoundIds ActionSound = SoundIds.SOUND_NONE;

	public override void Initialize() {
		createPool(ProjectileId);
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		// With no target the boss itself becomes the target, so the projectile homes back on its
		// parent.
		target = target == null ? parent : target;
		freezingProjectile = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
		FreezingBulletHandler ph = freezingProjectile.GetComponent<FreezingBulletHandler>();
		float scaledDamage = ProjectileDamage * GameData.Instance.getDamageDifficultyMultiplier();
		ph.init(ProjectileSpeed, 0f, scaledDamage, DamageType.TYPE_DEFAULT, parent.gameObject, 0, WeaponIds.NOT_SET, false);
		ph.SetFreezeDuration(FreezeDuration);

		var fireDirection = (target.transform.position - parent.transform.position).normalized;
		// The y is set after normalizing, so the offset is longer than the spawn distance: a
		// direction of (1,0,0) becomes (1,0.5,0), and with distance 2 the projectile appears 2
		// units ahead and 1 unit up.
		fireDirection.y = 0.5f;
		var spawnPosition = parent.transform.position + fireDirection * ProjectileSpawnDistance;
		freezingProjectile.transform.position = spawnPosition;
		movementHandler = freezingProjectile.GetComponent<HomingMovementHandler>();
		if (movementHandler == null) {
			movementHandler = freezingProjectile.AddComponent<HomingMovementHandler>();
		}
		if (movementHandler) {
			movementHandler.setTarget(target);
			movementHandler.speed = ProjectileSpeed;
			movementHandler.DestroyScriptOnEnd = true;
		}

		// The sound is optional; SOUND_NONE skips it.
		if (ActionSound != SoundIds.SOUND_NONE) {
			AudioManager.Instance.playSound(ActionSound);
		}

		callActionEnded();
	}
	
	public override void AnimationEvent(string param) {
	}

	public override void StopAction(){
	}
	
}
