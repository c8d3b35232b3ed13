/*
 * Sets the camera's orthographic size to the aspect ratio times 10; 1920x1080 gives about 17.8.
 */
using UnityEngine;

public class InitOrtographicSize : MonoBehaviour
{
	public void Start()
	{
		GetComponent<Camera>().orthographicSize = (float)Screen.width / (float)Screen.height * 10f;
	}
}
