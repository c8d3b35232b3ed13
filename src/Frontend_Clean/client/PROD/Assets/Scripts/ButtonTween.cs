/*
 * Plays a press animation on tweenTarget: iTween shrinks it to 0.75 scale over tweenTime, then,
 * after a real-time wait of the same length, scales it from 0.75 back up. OnDisable stops the
 * tweens and restores unit scale.
 */
using System.Collections;
using UnityEngine;

public class ButtonTween : MonoBehaviour
{
	public GameObject tweenTarget;
	private Hashtable _tweenArgs;

	public float tweenTime = 0.15f;

	[Range(0, 1)]
	[Tooltip("How long we play the tween until button action is taken")]
	public float tweenWait = 0.5f;

	// Use this for initialization
	private void Start()
	{
		_tweenArgs = new Hashtable
		{
			{ "easeType", iTween.EaseType.easeOutSine },
			{ "scale", Vector3.one * 0.75f },
			{ "time", tweenTime },
			{ "islocal", true },
			{ "movetopath", false }
		};
	}

	// Update is called once per frame
	private void Update()
	{
	}

	private void OnDisable()
	{
		iTween.Stop(tweenTarget);
		tweenTarget.transform.localScale = Vector3.one;
	}

	public void tweenButton()
	{
		StartCoroutine(handleTween());
	}

	private IEnumerator handleTween()
	{
		tweenTarget.transform.localScale = Vector3.one;
		iTween.ScaleTo(tweenTarget, _tweenArgs);

		yield return new WaitForSecondsRealtime(tweenTime);

		// ScaleFrom animates from the given 0.75 back to the current scale, so this reset makes 1
		// the end value.
		tweenTarget.transform.localScale = Vector3.one;
		iTween.ScaleFrom(tweenTarget, _tweenArgs);
	}
}
