/*
 * Pulses a CanvasGroup's alpha on a sine wave between MinAlpha and MaxAlpha, multiplied by Fade
 * and by a multiplier that eases toward TargetAlphaMultiplier. All timing uses unscaled time, so
 * the pulse and the fades keep running while Time.timeScale is zero. FadeIn lowers Fade from 1 to
 * 0 and FadeOut raises it back to 1, each through its own coroutine.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CanvasGroup))]
public class AlphaAnimator : MonoBehaviour 
{
	private CanvasGroup canvasGroup;

	public float Fade;
	public float Frequency = 2f;
	public float MinAlpha = 0.1f;
	public float MaxAlpha = 0.2f;
	public float TimeArgument;
	public float TargetAlphaMultiplier = 1f;
	private float currentMultiplier = 1f;

	private void Start()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		currentMultiplier = TargetAlphaMultiplier;
		Fade = 1f;
	}

	private void Update()
	{
		// Frequency counts cycles per unscaled second, so the default 2 repeats the pulse every
		// 0.5 s; Utils.ScaleValue gets the sine's -1..1 range and the MinAlpha..MaxAlpha range.
		canvasGroup.alpha = Utils.ScaleValue(Mathf.Sin(TimeArgument*Frequency*Mathf.PI*2f), -1f, 1f, MinAlpha, MaxAlpha) * Fade * currentMultiplier;
		currentMultiplier = Mathf.Lerp(currentMultiplier, TargetAlphaMultiplier, Utils.UnscaledDeltaLerp*0.3f);
		TimeArgument += Time.unscaledDeltaTime;
	}

	public void FadeIn(float time)
	{
		if(gameObject.activeInHierarchy)
			StartCoroutine(FadeInRoutine(time));
	}

	private IEnumerator FadeInRoutine(float time)
	{
		Fade = 1f;

		while(Fade > 0f)
		{
			Fade -= Time.unscaledDeltaTime / time;
			yield return null;
		}
		Fade = 0f;
	}

	public void FadeOut(float time)
	{
		if(gameObject.activeInHierarchy)
			StartCoroutine(FadeOutRoutine(time));
	}

	private IEnumerator FadeOutRoutine(float time)
	{
		Fade = 0f;
		// Restarting TimeArgument makes the pulse begin at sin(0), the middle of its alpha range.
		TimeArgument = 0f;

		while(Fade < 1f)
		{
			Fade += Time.unscaledDeltaTime / time;
			yield return null;
		}
		Fade = 1f;
	}
}
