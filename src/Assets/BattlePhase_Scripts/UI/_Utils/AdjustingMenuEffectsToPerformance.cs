/*
 * Activates every listed effect when the selected quality is 1 or higher; otherwise the effects
 * keep their scene state.
 */
using UnityEngine;

public class AdjustingMenuEffectsToPerformance : MonoBehaviour
{
	[SerializeField]
	private GameObject[] EffectsOnlyForHighPerformance;
	
	private void Start () 
	{
		if (QualityManager.GetSelectedQuality() >= 1)
		{
			for (int i = 0; i < EffectsOnlyForHighPerformance.Length; ++ i) 
			{
				EffectsOnlyForHighPerformance [i].SetActive (true);
			}
		}
	}
}
