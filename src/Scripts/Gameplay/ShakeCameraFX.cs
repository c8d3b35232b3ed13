/*
 * Shakes the level's main camera through its CameraFollow component, either when this object is
 * enabled or, if shakeOnDisable is set, when it is disabled instead.
 */
using UnityEngine;

public class ShakeCameraFX : MonoBehaviour {

	public bool shakeOnDisable;
	public float shakeTime = 0.25f;
	public float shakeAmount = 2.0f;


	void OnEnable()
	{
		if (!shakeOnDisable)
		{
			doShake();
		}
	}
	
	void OnDisable()
	{
		if (shakeOnDisable)
		{
			doShake();
		}
	}

	private void doShake()
	{
		Camera mainCamera = LevelController.Instance.mainCamera;
		if (mainCamera && mainCamera.GetComponent<CameraFollow>() && mainCamera.isActiveAndEnabled)
		{
			mainCamera.GetComponent<CameraFollow>().shake(shakeTime, shakeAmount);
		}
	}
}
