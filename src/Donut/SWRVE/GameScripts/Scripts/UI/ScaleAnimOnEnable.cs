/*
 * Pops an object in from endScale down to its normal size each time it is enabled, ignoring time
 * scale so it also plays while the game is paused.
 */
using UnityEngine;

public class ScaleAnimOnEnable : MonoBehaviour
{
	public float endScale = 1.5f;

	protected virtual void OnEnable()
	{
		// Scale is reset to one and any running scale tween is stopped, so ScaleFrom always ends
		// at normal size.
		transform.localScale = Vector3.one;
		iTween.Stop(gameObject, "scale");
		iTween.ScaleFrom(gameObject, iTween.Hash(//
			"easeType", global::iTween.EaseType.easeOutBack, //
			"scale", new Vector3(endScale, endScale, endScale),                        //
			"time", 0.3f,            //
			"islocal", true,            //
			"movetopath", false,         //
						 "ignoretimescale", true,  //
						"delay", 0.02f  //
		));
	}
}
