/*
 * Every frame, snaps the object's world Y back to TargetYPosition whenever it drifts beyond a tiny
 * tolerance, leaving X and Z unchanged.
 */
using UnityEngine;

public class KeepVerticalPosition : MonoBehaviour {
	
	public float TargetYPosition;
	
	
	// Update is called once per frame
	protected virtual void Update () 
	{
		if (Mathf.Abs(transform.position.y - TargetYPosition) > 0.0001f) 
		{
			transform.position = new Vector3(transform.position.x, TargetYPosition, transform.position.z);
		}
	}
}
