/*
 * On start, places a helicopter object from the pool at this object's pose and triggers this
 * object's pickup animation; for a player, also positions the action camera and freezes physics.
 */
using UnityEngine;

public class HelicopterEvacuationAnimationHandler : MonoBehaviour
{

	public void Start ()
	{
		Animator animator = GetComponent<Animator> ();

		GameObject objectCopy = ListConfig<PoolSpecs, PoolIds>.getFromPool (PoolIds.POOLED_HELICOPTER_EVACUATE);
		objectCopy.transform.position = transform.position;
		objectCopy.transform.rotation = transform.rotation;
		Animator animatorCopy;
		animatorCopy = objectCopy.GetComponent<Animator> ();

		animatorCopy.Update (Time.deltaTime);

		// AlwaysAnimate keeps the animation running even when off-screen.
		animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		animator.SetTrigger ("HelicopterPickup");
		// Steps four frames' worth of time so the trigger is applied at once.
		animator.Update (Time.deltaTime * 4f);

		PlayerController pc = GetComponent<PlayerController> ();

		if (pc) {
			GameObject actionCam = LevelController.Instance.actionShotCamera;
			// Offsets the camera 15 units back on x and z, keeping its height.
			actionCam.transform.position = new Vector3 (transform.position.x - 15f, actionCam.transform.position.y, transform.position.z - 15f);
			actionCam.SetActive (true);

			GetComponent<Rigidbody> ().constraints = RigidbodyConstraints.FreezeAll;
		}



	}

}
