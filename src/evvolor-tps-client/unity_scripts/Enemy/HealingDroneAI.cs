/*
 * A drone that, once given a target, chases it, sends it a heal hit every 500 ms and aims its
 * particles at it. It kills itself once the target is missing or inactive.
 */
using UnityEngine;

public class HealingDroneAI : MonoBehaviour
{

	public Transform particlesTransform;

	HealthHandler healingTarget;

	public void SetTarget (GameObject target)
	{
		healingTarget = target.GetComponent<HealthHandler> ();
		GetComponent<TargetChaseHandler> ().setTarget (target);
		StartCoroutine (healingCoroutine ());

	}

	System.Collections.IEnumerator healingCoroutine ()
	{
		while (true) {
			// Each tick passes an amount of -5 with the heal damage type. The loop never ends by
			// itself.
			healingTarget.getHit (Vector3.zero, -5, DamageType.TYPE_HEAL, null, false, string.Empty, WeaponIds.NOT_SET);
			yield return CoroutineUtils.General.WaitFor500Ms;
		}
	}

	protected virtual void LateUpdate ()
	{
		// The drone's own death is triggered here, so losing the target ends the drone.
		if (healingTarget != null && healingTarget.gameObject.activeInHierarchy) {
			particlesTransform.LookAt (healingTarget.transform);
		} else {
			GetComponent<HealthHandler> ().kill ();
		}
	}
}
