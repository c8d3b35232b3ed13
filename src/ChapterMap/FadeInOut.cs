/*
 * Controls a black Image used as a screen fade. It fades in from black on start or when re-enabled
 * while still visible, and Fade darkens to black, runs a mid action, then clears, running an end
 * action once alpha drops below half.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FadeInOut : MonoBehaviour
{
	/// <summary>
	/// Set while a Fade runs, so overlapping calls wait their turn instead of fighting over the
	/// alpha.
	/// </summary>
	private bool fading;
	private Image image;

	void Start()
	{
		image = image ?? GetComponent<Image>();
		image.color = new Color(0, 0, 0, 1);
		StartCoroutine(FadeIn());
	}

	void OnEnable()
	{
		image = image ?? GetComponent<Image>();
		if (image.color.a > 0)
		{
			image.color = new Color(0, 0, 0, 1);
			StartCoroutine(FadeIn());
		}
	}

	IEnumerator FadeIn()
	{
		image.color = new Color(0, 0, 0, 1);
		yield return null;
		yield return null;

		while (image.color.a > 0)
		{
			// Drops alpha by 3 per second, so the fade-in takes about a third of a second.
			image.color = new Color(0, 0, 0, image.color.a - Time.unscaledDeltaTime * 3f);
			yield return null;
		}

		image.color = new Color(0, 0, 0, 0);
	}

	public void Fade(float fadeTime, System.Action midFadeAction, System.Action endFadeAction, MonoBehaviour couroutineInvoker = null)
	{
		if (couroutineInvoker != null)
		{
			// A coroutine stops when its host's GameObject is deactivated, so another host can
			// keep the fade running.
			couroutineInvoker.StartCoroutine(FadeRoutine(fadeTime, midFadeAction, endFadeAction));
		}
		else
		{
			StartCoroutine(FadeRoutine(fadeTime, midFadeAction, endFadeAction));
		}
	}

	IEnumerator FadeRoutine(float fadeTime, System.Action midFadeAction, System.Action endFadeAction)
	{
		while (fading)
		{
			yield return null;
		}

		fading = true;
		while (image.color.a < 1)
		{
			image.color = new Color(0, 0, 0, image.color.a + Time.unscaledDeltaTime / fadeTime);
			yield return null;
		}

		image.color = new Color(0, 0, 0, 1);
		yield return null;

		if (midFadeAction != null)
		{
			midFadeAction();
		}

		yield return null;
		yield return null;

		while (image.color.a > 0)
		{
			image.color = new Color(0, 0, 0, image.color.a - Time.unscaledDeltaTime / fadeTime);

			if (image.color.a < 0.5)
			{
				if (endFadeAction != null)
				{
					endFadeAction();
					endFadeAction = null;
				}
			}

			yield return null;
		}

		image.color = new Color(0, 0, 0, 0);
		fading = false;
	}
}
