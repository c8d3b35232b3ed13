/*
 * A boss action that throws a pooled bomb at the target. StartAction checks that the boss carries
 * a "Bomb" item and sets the ThrowOn animation trigger. The animation then calls AnimationEvent,
 * which starts the throw coroutine. The throw hides the held bomb and launches a projectile with
 * its collider off. A follow-up coroutine regrows the held bomb, turns the collider on after one
 * wait, and ends the action after a second wait.
 */
using UnityEngine;
using System.Collections;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/BombThrowAction")]
public class BombThrowAction : BossAction {

	Coroutine grenadeThrowCoroutine;

	GameObject parent;
	GameObject target;
	Transform bombPosition;

	PoolIds ProjectileId = PoolIds.POOLED_BOSS_BOMB;

	public override void Initialize() {
		createPool(ProjectileId);
	}

	public override void StartAction(GameObject parent, GameObject target = null) {
		this.parent = parent;
		this.target = target;

		BossItemsHandler bossItemsHandler = parent.GetComponent<BossItemsHandler>();

		// Without a Bomb item there is nothing to throw, so the action ends at once and no trigger
		// is set.
		if (bossItemsHandler != null && bossItemsHandler.HasItem("Bomb")) {
			bombPosition = bossItemsHandler.GetItem("Bomb").transform;
		}
		else {
			callActionEnded();
			return;
		}

		Animator animator = parent.GetComponent<Animator>();
		animator.SetTrigger("ThrowOn");
	}

	IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		bombPosition.localScale = Vector3.zero;

		GameObject grenade = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);

		SelfExploder selfExploder = grenade.GetComponent<SelfExploder>();

		if (selfExploder) {
			selfExploder.assignOwner(parent);
		}

		grenade.transform.position = bombPosition.position;
		Collider coll = grenade.GetComponent<Collider>();
		coll.enabled = false;

		// Random.onUnitSphere has length 1, so doubling it and zeroing y gives a horizontal offset
		// of at most 2 units; for example (0.6, 0.8, 0) becomes (1.2, 0, 0).
		Vector3 deviation = Random.onUnitSphere * 2;
		deviation.y = 0;
		Vector3 grenadeTarget = target.transform.position + deviation;
		grenade.GetComponent<PhysicsLauncher>().setTarget(grenadeTarget);

		// This coroutine is not stored, so StopAction, which stops only grenadeThrowCoroutine,
		// leaves it running through to callActionEnded.
		LevelController.Instance.StartCoroutine(enableCollider(coll));

		yield return null;
	}

	IEnumerator enableCollider(Collider coll) {
		bombPosition.localScale = Vector3.zero;

		iTween.ScaleTo(bombPosition.gameObject, Vector3.one, 3f);
		yield return CoroutineUtils.General.WaitFor1000Ms;

		coll.enabled = true;
		yield return CoroutineUtils.General.WaitFor1500Ms;

		callActionEnded();
	}

	public override void AnimationEvent(string param) {
		grenadeThrowCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
	}

	public override void StopAction() {
		if (grenadeThrowCoroutine != null) {
			LevelController.Instance.StopCoroutine(grenadeThrowCoroutine);
		}
	}

}
