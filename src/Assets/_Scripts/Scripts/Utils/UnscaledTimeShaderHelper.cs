/*
 * Each frame sends every assigned material an _UnscaledTime vector of (t × 0.05, t, t × 2, t × 3),
 * where t is unscaled time, so shaders keep animating when timeScale is zero.
 */
using UnityEngine;

public class UnscaledTimeShaderHelper : MonoBehaviour
{
	public Material [] materials; 

	// Update is called once per frame
	private void  Update (){
		for (int index = 0; index <  materials.Length; index++)
		{
			materials[index].SetVector("_UnscaledTime",new Vector4( Time.unscaledTime*0.05f, Time.unscaledTime, Time.unscaledTime*2.0f, Time.unscaledTime*3.0f));
		}
	}
}
