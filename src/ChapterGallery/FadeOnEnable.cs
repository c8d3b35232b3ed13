/*
 * Fades a CanvasGroup up to full alpha whenever the object is enabled, on unscaled time so pausing
 * does not stop it, then optionally fades it out and deactivates the object.
 */
using UnityEngine;
using System.Collections;

public class FadeOnEnable : MonoBehaviour
{
	private CanvasGroup canvasGroup;
	public float FadeTime = 1f;

	[Tooltip("Seconds to disable automatically. Set negative to not use.")]
	public float DisableAfter = 4f;

	public void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
	}

	void OnEnable()
	{
		FadeEnable();
	}

	public void FadeEnable()
	{
		StartCoroutine(FadeEnableRoutine());
	}

	private IEnumerator FadeEnableRoutine()
	{
		// Captured before the fade-in, so DisableAfter counts from enabling and includes the fade
		// time; a zero value also skips auto-disable.
		float time = Time.unscaledTime;

		while (canvasGroup.alpha < 1)
		{
			canvasGroup.alpha += Time.unscaledDeltaTime / FadeTime;
			yield return null;
		}

		canvasGroup.alpha = 1f;

		if (DisableAfter > 0)
		{
			while (Time.unscaledTime < time + DisableAfter)
			{
				yield return CoroutineUtils.Realtime.WaitFor100Ms;
			}

			FadeDisable();
		}
	}

	public void FadeDisable()
	{
		StartCoroutine(FadeDisableRoutine());
	}

	private IEnumerator FadeDisableRoutine()
	{
		while (canvasGroup.alpha > 0)
		{
			canvasGroup.alpha -= Time.unscaledDeltaTime / FadeTime;
			yield return null;
		}

		canvasGroup.alpha = 0;
		gameObject.SetActive(false);
	}
}
