/*
 * Moves a frog's tongue bone toward a target and can drag the player along with it. TryGrabTarget
 * sets the target and runs TongueGrab. TongueGrab has iTween animate an eject factor from 0 to 1
 * over half of GrabTime, checks whether the player is near the tongue, then retracts over the
 * other half. While a target is set, LateUpdate recomputes a clamped aim point each frame, smooths
 * it, and places the bone between its rest position and that point by the eject factor. While
 * dragging, it moves the player onto the tongue in x and z.
 */
using System;
using System.Collections;
using UnityEngine;
public class FrogTongueHandler : MonoBehaviour
{
	public Transform TongueBone;
	public float MaxAngleSpan = 60;
	public float MaxTongueLength = 20;
	public float MaxTongueAffectionDistance = 3f;
	public float GrabTime = 1f;

	private Transform currentTarget;
	private Quaternion direction;
	private float currentTongueEject;
	private Vector3 tongueStart;
	private Vector3 clampedTarget;
	private bool playerDrag;
	private Vector3 lerpedTarget;

	void Start ()
	{
		// The rest position in the parent's local space is the zero end of the eject lerp in
		// LateUpdate.
		tongueStart = TongueBone.localPosition;
	}

	public IEnumerator TryGrabTarget(Transform target, Action grabSuccessfull)
	{
		currentTarget = target;
		yield return TongueGrab(grabSuccessfull);
		currentTarget = null;
	}

	IEnumerator TongueGrab(Action grabAction)
	{
		playerDrag = false;

		CalculateClampedTarget();

		// Seeds the smoothed target so that the first LateUpdate starts from the current aim and
		// not from an earlier grab's point.
		lerpedTarget = clampedTarget;

		// iTween calls TongueEject each update with the tweened value, which LateUpdate reads.
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", GrabTime / 2, "onupdatetarget", gameObject,
			"easetype", iTween.EaseType.easeOutCubic, "onupdate", "TongueEject"));

		yield return new WaitForSeconds(GrabTime / 2);
		// The player is checked once, at full extension; if they are close, the drag lasts through
		// the retraction.
		if (Vector3.Distance(LevelController.Instance.player.transform.position, TongueBone.transform.position) <
			MaxTongueAffectionDistance)
		{
			playerDrag = true;
			if (grabAction != null)
				grabAction();
		}

		iTween.ValueTo(gameObject, iTween.Hash("from", 1, "to", 0, "time", GrabTime / 2, "onupdatetarget", gameObject,
			"easetype", iTween.EaseType.easeInCubic, "onupdate", "TongueEject"));

		yield return new WaitForSeconds(GrabTime / 2);
		playerDrag = false;
	}

	void CalculateClampedTarget()
	{
		clampedTarget = currentTarget.position;

		float distanceToTarget = Vector3.Distance(transform.position, clampedTarget);
		Vector3 directionToTarget = clampedTarget - transform.position;
		directionToTarget.y = 0;
		directionToTarget = directionToTarget.normalized;
		Vector3 forwardDirection = transform.forward;
		forwardDirection.y = 0;
		forwardDirection = forwardDirection.normalized;

		Debug.DrawRay(transform.position, forwardDirection * distanceToTarget, Color.yellow, 4f);
		Debug.DrawRay(transform.position, directionToTarget * distanceToTarget, Color.red, 4f);

		Quaternion toRotation = Quaternion.LookRotation(directionToTarget, Vector3.up);
		Quaternion curRotation = Quaternion.LookRotation(forwardDirection, Vector3.up);

		// Limits the horizontal aim to half of MaxAngleSpan on either side of forward; with a span
		// of 60 and a target 50 degrees off, the aim is 30 degrees off.
		Quaternion clampedDir = Quaternion.RotateTowards(curRotation, toRotation, MaxAngleSpan / 2);
		// Puts the tip height 70% of the way from the target's height toward the tongue bone's
		// height.
		clampedTarget.y = Mathf.Lerp(currentTarget.position.y, TongueBone.position.y, 0.7f);
		Vector3 target = transform.position;
		target.y = clampedTarget.y;

		// The reach is the target distance, capped at MaxTongueLength.
		clampedTarget = target + (clampedDir * Vector3.forward * Mathf.Min(distanceToTarget, MaxTongueLength));

		Debug.DrawRay(transform.position, clampedDir * Vector3.forward * distanceToTarget, Color.magenta, 4f);
	}

	void TongueEject(float value)
	{
		currentTongueEject = value;
	}

	void LateUpdate()
	{
		if (currentTarget != null)
		{
			CalculateClampedTarget();
			// Moves 2% of the way each frame, so the smoothing speed depends on frame rate.
			lerpedTarget = Vector3.Lerp(lerpedTarget, clampedTarget, 0.02f);

			var localTarget = (TongueBone.parent.InverseTransformPoint(lerpedTarget));
			// An eject value of 0 keeps the bone at rest, and 1 puts it at the smoothed target.
			TongueBone.localPosition = Vector3.LerpUnclamped(tongueStart, localTarget, currentTongueEject);
			if (playerDrag)
			{
				float oldPlayerHeight = LevelController.Instance.player.transform.position.y;
				Vector3 newPlayerPos = TongueBone.transform.position;
				// Only x and z follow the tongue; the player keeps their own height.
				newPlayerPos.y = oldPlayerHeight;
				LevelController.Instance.player.transform.position = newPlayerPos;
			}
		}
	}
}
