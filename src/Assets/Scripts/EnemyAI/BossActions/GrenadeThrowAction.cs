/*
 * Throws NumberOfThrows pooled timed grenades at random spots around the target, one every
 * ThrowInterval. Each grenade is given the boss as owner if it has a SelfExploder, placed 3 units
 * above the boss and launched by its PhysicsLauncher. A separate short coroutine turns its
 * collider back on after half a second. The action ends after the last interval wait, so 3 throws
 * at 1 s take 3 s.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/GrenadeThrowAction")]
public class GrenadeThrowAction : BossAction {
    public int NumberOfThrows = 3;
    public float ThrowInterval = 1.0f;
    private PoolIds ProjectileId = PoolIds.POOLED_TIMED_GRENADE;
    Coroutine grenadeThrowCoroutine;
	public override void Initialize() {
		createPool(ProjectileId);
    }
    public override void StartAction(GameObject parent, GameObject target = null){
        grenadeThrowCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    }

    private IEnumerator actionCoroutine(GameObject parent, GameObject target = null) {
		var WFS = new WaitForSeconds(ThrowInterval);
        for(int throwIndex = 0; throwIndex < NumberOfThrows; ++throwIndex) {
            GameObject grenade = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
			var selfExploder = grenade.GetComponent<SelfExploder>();
			if(selfExploder) {
				selfExploder.assignOwner(parent);
			}
            grenade.transform.position = parent.transform.position + Vector3.up*3;
            var coll = grenade.GetComponent<Collider>();
            // The collider stays off for the first 0.5 s of flight, while the grenade is still
            // near its spawn point above the boss.
            coll.enabled = false;
            // Flattening a point on the unit sphere gives a horizontal offset of at most 6 units:
            // (0.6,0.8,0)*6 loses its y and lands 3.6 units off on x.
            var deviation = UnityEngine.Random.onUnitSphere * 6f;
			deviation.y = 0;
            Vector3 grenadeTarget = target.transform.position + deviation;
            grenade.GetComponent<PhysicsLauncher>().setTarget(grenadeTarget);
            // Runs on its own coroutine, so StopAction does not stop it and already thrown
            // grenades still get their colliders back.
            LevelController.Instance.StartCoroutine(enableCollider(coll));
            yield return WFS;
        }

        callActionEnded();
    }

	private IEnumerator enableCollider(Collider coll) {
		yield return CoroutineUtils.General.WaitFor500Ms;
		coll.enabled = true;
	}
	
	public override void AnimationEvent(string param) {
	}

    /// <summary>
    /// Stops any throws not yet made but does not call callActionEnded.
    /// </summary>
    public override void StopAction() {
        if (grenadeThrowCoroutine != null) {
            LevelController.Instance.StopCoroutine(grenadeThrowCoroutine);
        }
    }
}
