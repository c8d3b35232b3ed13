/*
 * Each LateUpdate copies the camera's rotation onto this transform, retrying CameraMain.main every
 * frame while no camera is set.
 */
using UnityEngine;

public class Billboarder : MonoBehaviour 
{
	public Camera CameraToUse;
	// Use this for initialization
	private void Start () 
	{
		if(CameraToUse == null)
			CameraToUse = CameraMain.main;
	}
	
	private void LateUpdate()
	{
		if(CameraToUse != null && transform.rotation != CameraToUse.transform.rotation)
			transform.rotation = CameraToUse.transform.rotation;
		else if(CameraToUse == null)
			CameraToUse = CameraMain.main;
	}
}
