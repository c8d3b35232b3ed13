/*
 * Destroys the assigned console object in non-debug builds only.
 */
using UnityEngine;

public class LunarConsoleInit : MonoBehaviour
{
	public GameObject lunarConsole;

	private void Awake()
	{
		if(!Debug.isDebugBuild && lunarConsole)
		{
			Destroy(lunarConsole);
		}
	}
}
