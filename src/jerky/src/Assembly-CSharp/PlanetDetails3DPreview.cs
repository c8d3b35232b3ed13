/*
 * A component whose SetMission accepts a mission and does nothing with it.
 */
using UnityEngine;

public class PlanetDetails3DPreview : MonoBehaviour
{
	public void SetMission(Mission mission)
	{
	}
}
