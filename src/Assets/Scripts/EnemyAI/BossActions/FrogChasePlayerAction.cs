/*
 * Frog boss movement that hops toward the target until it is within TargetDistance or
 * MaxChaseDuration runs out, leaving poison clouds along the way. StartAction ends at once when
 * the target is already close. Otherwise it adds and configures a TargetChaseHandler on the
 * parent, sets the jump animation and starts a coroutine. Each pass of that coroutine drops a
 * cloud, then waits ten short steps. During those steps the chase handler is enabled only while
 * the animator is in "Enemy_Frog_Jump", so the frog moves only during the jump. The camera shakes
 * if the jump is still playing. Finish destroys the handler and stops the coroutine.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FrogChasePlayerAction")]
public class FrogChasePlayerAction : BossAction {
	TargetChaseHandler targetChaseHandler;
	GameObject _parent;
	Animator animator;
	Coroutine movementCoroutine;
	CameraFollow cameraFollow;
	GameObject frogPoisonCloud;
	private float LastPoisonCloudSoundTime;

	public float MaxChaseDuration = 9999f;
	public float TargetDistance = 8f;
	public float SpeedModifier = 1f;
	public float PoisonCloudDuration = 10;
	public float PoisonCloudDamagePerSecond = 10;

	public SoundIds PoisonCloudSoundId = SoundIds.SOUND_NONE;
	public float MinimumTimeBetweenPoisonCloudSounds = 2;

	public override void Initialize() {
		frogPoisonCloud = Resources.Load<GameObject>("Prefabs/Particles/FrogPoisonCloud");
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		// Resetting to 0 lets the first cloud sound play once Time.time passes the minimum gap,
		// for example after 2 seconds of play with the default.
		LastPoisonCloudSoundTime = 0;
		_parent = parent;
		float dist = Vector3.Distance(parent.transform.position, target.transform.position);
		if (dist > TargetDistance) {
			cameraFollow = LevelController.Instance.mainCamera.GetComponent<CameraFollow>();
			animator = parent.GetComponentInChildren<Animator>();
			animator.speed = SpeedModifier;
			// A fresh handler is added for each chase, and Finish destroys it.
			targetChaseHandler = parent.AddComponent<TargetChaseHandler>();
			// Movement speed scales with SpeedModifier, as the animator speed does; a modifier of
			// 1.5 gives speed 15.
			targetChaseHandler.speed = 10 * SpeedModifier;
			targetChaseHandler.maxDistance = 1f;
			targetChaseHandler.minDistance = 0.0f;
			targetChaseHandler.timeCompensationLimit = 0.5f;
			targetChaseHandler.maxTimeCompensation = 4f;
			targetChaseHandler.maxAngleDelta = 100f;
			targetChaseHandler.minMovementTime = 0.25f;
			targetChaseHandler.requireLineOfSight = false;
			targetChaseHandler.setTarget(target);
			animator.SetBool("Jump", true);
			movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
		}  else {
			callActionEnded();
		}
	}

	private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		// The step shortens as SpeedModifier grows: 0.045 / 1.5 = 0.03 s, so ten steps take 0.3 s
		// instead of 0.45 s.
		var WFS = new WaitForSeconds(0.045f/SpeedModifier);
		// With the default of 9999 seconds, closing the distance is in practice the only way out.
		var endTime = Time.time + MaxChaseDuration;
		while(Time.time < endTime) {
			targetChaseHandler.enabled = animator.GetCurrentAnimatorStateInfo(0).IsName("Enemy_Frog_Jump");
			float distanceToTarget = Vector3.Distance(parent.transform.position, target.transform.position);
			// Distance is checked only once per pass, roughly every ten steps, so the frog can end
			// up closer than TargetDistance.
			if (distanceToTarget <= TargetDistance) {
				break;
			}

			SpawnPoisonCloud(parent);
			// The enabled flag is refreshed before each wait, so movement follows the animator
			// state step by step.
			for(var i = 0; i < 10; ++i) {
				targetChaseHandler.enabled = animator.GetCurrentAnimatorStateInfo(0).IsName("Enemy_Frog_Jump");
				yield return WFS;
			}
			if(animator.GetCurrentAnimatorStateInfo(0).IsName("Enemy_Frog_Jump")) {
				cameraFollow.shake(0.3f, 0.8f);
			}
		}
		Finish();
		callActionEnded();

		yield break;
	}

	private void SpawnPoisonCloud(GameObject parent)
	{
		var poisonCloud = (GameObject)Instantiate (frogPoisonCloud, parent.transform.position, parent.transform.rotation);
		var particleSystems = poisonCloud.GetComponentsInChildren<ParticleSystem> ();
		for (var i = 0; i < particleSystems.Length; ++i) {
			// Each system is stopped before its main module is changed, because Unity does not
			// allow the duration to be set while a system is playing.
			particleSystems[i].Stop();
			var mainModule = particleSystems[i].main;
			mainModule.duration = PoisonCloudDuration;
			mainModule.startLifetime = PoisonCloudDuration;
			particleSystems[i].Play();
		}
		var areaDamage = poisonCloud.AddComponent<AreaDamage>();
		areaDamage.Center = parent.transform.position;
		areaDamage.Radius = 10;
		// Damage lasts 90% of the visual life, so a 10 s cloud deals damage for 9 s over a fixed
		// radius of 10.
		areaDamage.Duration = PoisonCloudDuration * 0.9f;
		areaDamage.Damage = PoisonCloudDamagePerSecond;
		// Throttles the sound: after one plays at t=5, clouds spawned before t=7 stay silent with
		// the default gap of 2.
		if(PoisonCloudSoundId != SoundIds.SOUND_NONE && Time.time > LastPoisonCloudSoundTime + MinimumTimeBetweenPoisonCloudSounds) {
			AudioManager.Instance.playSound(PoisonCloudSoundId);
			LastPoisonCloudSoundTime = Time.time;
		}
	}
	
	public override void StopAction() {
		Finish();
	}

	void Finish() {
		animator.SetBool("Jump", false);
		if (targetChaseHandler != null) {
			Destroy(targetChaseHandler);
		}
		if (movementCoroutine != null) {
			LevelController.Instance.StopCoroutine(movementCoroutine);
			movementCoroutine = null;
		}
	}

	public override void AnimationEvent(string param) {
	}
}
