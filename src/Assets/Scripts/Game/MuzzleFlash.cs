/*
 * Gives the flash a random yaw each time it is enabled.
 */
using UnityEngine;

public class MuzzleFlash : MonoBehaviour {

	void OnEnable () {
		transform.Rotate( 0.0f, Random.Range(0.0f, 360.0f), 0.0f );
	}
}
