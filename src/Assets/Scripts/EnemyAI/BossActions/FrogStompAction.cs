/*
 * Frog boss leap that jumps in an arc toward the target's position, capped at MaxJumpRange, and
 * lands with a stomp. The stomp shakes the camera, spawns dust, and damages and shoves a target
 * within 6 units. StartAction sets the animator speed, caches the camera follower, starts the
 * coroutine and plays the jump sound. The coroutine sets the "Jump" flag for a single frame, runs
 * StompRoutine, then calls Finish and callActionEnded. The landing point is fixed when the jump
 * begins, and an indicator prefab is placed there with its ExplosionTime set to JumpTime.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FrogStompAction")]
public class FrogStompAction : BossAction {
	Animator animator;
	Coroutine stompCoroutine;
	CameraFollow cameraFollow;
	GameObject stompDust;

	public float SpeedModifier = 1f;
	public float Damage = 50f;
	public float JumpHeight = 10f;
	public float JumpTime = 1f;
	public float MaxJumpRange = 20f;
	public SoundIds JumpSoundId = SoundIds.SOUND_NONE;
	public SoundIds LandingSoundId = SoundIds.SOUND_NONE;

	public override void Initialize() {
		stompDust = Resources.Load<GameObject>("Prefabs/Particles/frogStompParticle");
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		animator = parent.GetComponentInChildren<Animator>();
		animator.speed = SpeedModifier;
		cameraFollow = LevelController.Instance.mainCamera.GetComponent<CameraFollow>();
		stompCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
		if (JumpSoundId != SoundIds.SOUND_NONE) {
			AudioManager.Instance.playSound(JumpSoundId);
		}
	}

	private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		animator.SetBool("Jump", true);
		yield return CoroutineUtils.General.WaitForEndOfFrame;
		animator.SetBool("Jump", false);
		yield return StompRoutine(parent, target);
		Finish();
		callActionEnded();

		yield break;
	}

	private IEnumerator StompRoutine(GameObject parent, GameObject target) {
		Vector3 jumpTarget = target.transform.position;
		// The target point is flattened to the frog's height so the ground path is horizontal and
		// the arc comes only from the lift below.
		jumpTarget.y = parent.transform.position.y;
		var dir = (jumpTarget - parent.transform.position).normalized;
		var dst = Vector3.Distance(jumpTarget, parent.transform.position);
		// Caps the leap: a target 30 units away with MaxJumpRange 20 gives a landing point 20
		// units along the same direction.
		dst = Mathf.Min(dst, MaxJumpRange);
		jumpTarget = parent.transform.position + dir * dst;
		var startPosition = parent.transform.position;
		var areaAttack = Instantiate(Resources.Load("Prefabs/Weapons/FrogAreaAttackIndicator"), LevelController.Instance.transform) as GameObject;
		areaAttack.transform.position = jumpTarget;
		var areaAttackIndicator = areaAttack.GetComponent<FrogAreaAttackIndicator>();
		areaAttackIndicator.ExplosionTime = JumpTime;
		float time = 0;
		while(true) {
			var lerp = time / JumpTime;
			var pos = Vector3.Lerp(startPosition, jumpTarget, lerp);
			// Lift factor 1 - 4(t-0.5)^2 is 0 at both ends and 1 at mid-jump; at t=0.25 it is
			// 0.75, so with JumpHeight 10 the frog is 7.5 units up.
			pos = Vector3.Lerp(pos, pos + Vector3.up * JumpHeight, 1 - (lerp-0.5f) * (lerp - 0.5f) * 4);
			parent.transform.position = pos;
			yield return CoroutineUtils.General.WaitForEndOfFrame;
			time += Time.deltaTime;
			// The loop stops once elapsed time passes JumpTime, so the last frame may fall short
			// of the end; the next line snaps the frog exactly onto the landing point.
			if(time > JumpTime) {
				break;
			}
		}
		parent.transform.position = jumpTarget;
		cameraFollow.shake(0.5f, 1f);
		Instantiate(stompDust, parent.transform.position, Quaternion.identity);
		// Uses the target's position at landing, not at takeoff, so a target that moved away
		// escapes; a hit is also pushed 2 units along the jump direction.
		if(Vector3.Distance(target.transform.position, parent.transform.position) < 6f) {
			FrogBehaviourHelper.applyDamage(parent, Damage);
			target.transform.position += dir * 2f;
		}
		if (LandingSoundId != SoundIds.SOUND_NONE) {
			AudioManager.Instance.playSound(LandingSoundId);
		}
	}
	
	public override void StopAction() {
		Finish();
	}

	void Finish() {
		animator.SetBool("Jump", false);
		if(stompCoroutine != null) {
			LevelController.Instance.StopCoroutine(stompCoroutine);
		}
	}

	public override void AnimationEvent(string param) {
	}
}
