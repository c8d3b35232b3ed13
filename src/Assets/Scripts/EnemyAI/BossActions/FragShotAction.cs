/*
 * Fires a fixed number of pooled bullets at the target, one for each "RightLaserShot" animation
 * event, and aims each shot ahead of where the target is heading. StartAction resets the shot
 * counter, caches the animator and the laser bone, and starts a coroutine on LevelController. The
 * coroutine turns the right laser animation on, then checks every frame until laserShot has raised
 * the counter to NumberOfShots. Only AnimationEvent advances that counter, so the coroutine
 * finishes only while the animator keeps sending the event. It then turns the laser off and waits
 * half a second before calling callActionEnded.
 */
using UnityEngine;
using System.Collections;
using System;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FragShotAction")]
public class FragShotAction : BossAction {
	private float scaledBulletDamage;
	private int currentShotNumber;
	private Coroutine laserShotCoroutine;
	private Animator animator;
	private GameObject target;
	private Transform laserBone;
	public int NumberOfShots  = 5;
	public float BulletsSpeed  = 3f;
	public float BulletDamage  = 6f;
	
	public override void Initialize() {
		createPool(PoolIds.POOLED_BOSS_FRAG_BULLET);
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		// Damage is scaled once for each start, so every shot in a burst uses the same value; with
		// a multiplier of 1.5 the default 6 becomes 9.
		scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
		animator = parent.GetComponent<Animator>();
		currentShotNumber = 0;
		this.target = target;
		// The bone is looked up only when nothing is cached yet, and later starts reuse it.
		if (laserBone == null) {
			laserBone = parent.transform.FindDeepChild("LaserEnd_R");
		}
		laserShotCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
	}

	private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		animator.SetTrigger("RightLaserOn");
		while(currentShotNumber < NumberOfShots) {
			yield return CoroutineUtils.General.WaitForEndOfFrame;
		}
		animator.SetTrigger("RightLaserOff");
		yield return new WaitForSeconds(0.5f);

		callActionEnded();
		yield break;
	}

	private void laserShot() {
		var bullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_BOSS_FRAG_BULLET);
		BulletHandler bh = bullet.GetComponent<BulletHandler>();
		bh.init(BulletsSpeed, 0f, scaledBulletDamage, DamageType.TYPE_DEFAULT,null, 0, WeaponIds.NOT_SET, false);
		bullet.transform.position = laserBone.position;
		// Leads the aim by the target's speed times its direction vector; speed 4 along +x puts
		// the aim point 4 units ahead of the target on x.
		var pioneerMovementHandler = target.GetComponent<MovementHandler>();
		var targetMovementVector = pioneerMovementHandler.speed * pioneerMovementHandler.getDirectionVector();
		Vector3 targetPosition = target.transform.position + targetMovementVector;
		// The aim height is pinned to 0.5 whatever the target's own height.
		targetPosition.y = 0.5f;
		MovementHandler mh = bullet.GetComponent<MovementHandler>();
		if (mh) {
			mh.setTarget(targetPosition);
		}
		// Counts the shot even when the bullet has no MovementHandler, so the burst still ends.
		currentShotNumber++;
	}
	
	public override void AnimationEvent(string param) {
		if(param.Equals("RightLaserShot")){
			laserShot();
		}
	}

	/// <summary>
	/// Only halts the coroutine: it neither sends the laser-off trigger nor calls callActionEnded.
	/// </summary>
	public override void StopAction(){
		if(laserShotCoroutine != null){
			LevelController.Instance.StopCoroutine(laserShotCoroutine);
		}
	}
	
}
