/*
 * Frog boss breath attack that sprays an acid particle cone toward the target and deals damage
 * over a fixed window. StartAction can play an AudioSource on the parent as a looping sound. It
 * then starts two coroutines on LevelController: one keeps turning the frog toward the target, and
 * the other drives the attack. The attack plays "Attack1", spawns the venom particles as a child
 * of the boss, sweeps them with SineRotation and applies breath damage in ten ticks. Finish stops
 * both coroutines, clears the animation, stops the particles and stops the loop sound, and both
 * the normal end and StopAction use it.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/FrogPoisonAttack")]
public class FrogPoisonAttackAction : BossAction {
	Animator animator;
	Coroutine frogPoisonCoroutine;
	Coroutine rotationRoutine;
	private GameObject acidVenom;
	private ParticleSystem acidVenomSystem;
	public float AttackConeAngle = 30f;
	public float AttackConeLength = 8f;
	public float DamagePerSecond = 20f;
	public SoundIds AttackSound = SoundIds.SOUND_NONE;
	public bool UseSpecialAttackSoundLoopSourceIfPresent = false;
	private AudioSource AttackSoundLoopSource = null;

	public override void Initialize() {
		acidVenom = Resources.Load<GameObject>("Prefabs/Particles/AcidVenomParticles");
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		// The loop source is used only when the flag is set and the parent has an AudioSource;
		// otherwise only AttackSound is played.
		if(UseSpecialAttackSoundLoopSourceIfPresent) {
			AttackSoundLoopSource = parent.GetComponent<AudioSource>();
			if(AttackSoundLoopSource != null) {
				AttackSoundLoopSource.Play();
			}
		}
		animator = parent.GetComponent<Animator>();
		frogPoisonCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
		rotationRoutine = LevelController.Instance.StartCoroutine(rotationCoroutine(parent, target));
		if (AttackSound != SoundIds.SOUND_NONE) {
			AudioManager.Instance.playSound(AttackSound);
		}
	}

	private IEnumerator rotationCoroutine(GameObject parent, GameObject target) {
		while(true) {
			yield return FrogBehaviourHelper.RotateTowardTargetRoutine(parent, target, 150, 0.92f);
			yield return CoroutineUtils.General.WaitFor100Ms;
		}
	}

	private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		animator.SetBool("Attack1", true);
		animator.speed = 0.8f;
		yield return CoroutineUtils.General.WaitFor500Ms;
		// Parented to the boss so the spray follows the frog as the rotation coroutine turns it.
		acidVenomSystem = Instantiate(acidVenom, parent.transform).GetComponent<ParticleSystem>();
		acidVenomSystem.transform.localPosition = Vector3.zero;
		// Offset in world space, 1 unit up and 1 unit along the boss's forward from its pivot.
		acidVenomSystem.transform.position += Vector3.up + parent.transform.forward;
		var rot = acidVenomSystem.gameObject.AddComponent<SineRotation>();
		// The sweep is set to a 35 degree offset about Y with a 0.8 s period.
		rot.MaxRotationOffset = new Vector3(0, 35, 0);
		rot.SinePeroid = 0.8f;
		yield return CoroutineUtils.General.WaitFor500Ms;
		// The same 0.1 s is both the wait and the interval passed to the helper with
		// DamagePerSecond, so the ten ticks span one second of breath.
		var interval = 0.1f;
		var WFS = new WaitForSeconds(interval);
		for (var i = 0; i < 10; i++)
		{
			FrogBehaviourHelper.applyBreathDamage(parent, interval, acidVenomSystem, AttackConeAngle, AttackConeLength, DamagePerSecond);
			yield return WFS;
		}
		// The whole attack runs about 4 s: 0.5 s windup, 0.5 s spray before damage, 1 s of ticks
		// and 2 s of tail.
		yield return CoroutineUtils.General.WaitFor2000Ms;
		Finish();
		callActionEnded();
	}

	public override void StopAction() {
		Finish();
	}

	void Finish() {
		if(rotationRoutine != null) {
			LevelController.Instance.StopCoroutine(rotationRoutine);
			rotationRoutine = null;
		}
		if (frogPoisonCoroutine != null) {
			LevelController.Instance.StopCoroutine(frogPoisonCoroutine);
			frogPoisonCoroutine = null;
		}
		animator.SetBool("Attack1", false);
		if(acidVenomSystem != null) {
			// Stop halts emission but leaves existing particles to finish; the instance itself is
			// not destroyed here.
			acidVenomSystem.Stop();
		}
		if(UseSpecialAttackSoundLoopSourceIfPresent && AttackSoundLoopSource != null) {
			AttackSoundLoopSource.Stop();
		}
	}
	
	public override void AnimationEvent(string param) {
	}
}
