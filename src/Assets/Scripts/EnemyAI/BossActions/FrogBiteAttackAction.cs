/*
 * Frog boss attack that throws its tongue at the target and bites if the tongue connects. Two
 * coroutines run side by side on LevelController. One turns the frog toward the target without
 * end. The other plays the tongue animation, waits on FrogTongueHandler.TryGrabTarget and, if its
 * callback fired, turns, plays the bite animation and applies bite damage. Finish stops both
 * coroutines and clears the bite flag, and both the normal end and StopAction use it.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FrogBiteAttack")]
public class FrogBiteAttackAction : BossAction {
	Animator animator;
	Coroutine frogBiteRoutine;
	Coroutine rotationRoutine;
	FrogTongueHandler tongueHandler;

	public float DamageBite = 30;
	public float DamageTongue = 10;

	public override void Initialize() {
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		animator = parent.GetComponent<Animator>();
		tongueHandler = parent.GetComponent<FrogTongueHandler>();
		frogBiteRoutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
		rotationRoutine = LevelController.Instance.StartCoroutine(rotationCoroutine(parent, target));
	}

	private IEnumerator rotationCoroutine(GameObject parent, GameObject target) {
		// This loop never exits by itself; only Finish stops it.
		while(true) {
			yield return FrogBehaviourHelper.RotateTowardTargetRoutine(parent, target, 150, 0.92f);
			yield return CoroutineUtils.General.WaitFor100Ms;
		}
	}

	private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		animator.SetBool("Tongue", true);
		yield return CoroutineUtils.General.WaitFor200Ms;
		var grabbed = false;
		// The callback is the only place grabbed becomes true, and tongue damage is applied there
		// as well.
		yield return tongueHandler.TryGrabTarget(target.transform, () => {
			FrogBehaviourHelper.applyDamage(target, DamageTongue);
			grabbed = true;
		});
		// The tongue flag is cleared whether or not the grab succeeded.
		animator.SetBool("Tongue", false);
		if(grabbed) {
			yield return FrogBehaviourHelper.RotateTowardTargetRoutine(parent, target, 150, 0.92f);
			animator.SetBool("Attack2", true);
			yield return CoroutineUtils.General.WaitFor900Ms;

			FrogBehaviourHelper.applyDamage(parent, DamageBite);
			yield return CoroutineUtils.General.WaitFor100Ms;
		}
		// Finish runs before callActionEnded, so the rotation loop is stopped and Attack2 is
		// cleared before the action reports its end.
		Finish();
		callActionEnded();
	}
	
	void Finish() {
		animator.SetBool("Attack2", false);
		if (rotationRoutine != null) {
			LevelController.Instance.StopCoroutine(rotationRoutine);
			rotationRoutine = null;
		}
		if (frogBiteRoutine != null) {
			LevelController.Instance.StopCoroutine(frogBiteRoutine);
			frogBiteRoutine = null;
		}
	}
	
	public override void StopAction(){
		Finish();
	}

	public override void AnimationEvent(string param) {
	}
}
