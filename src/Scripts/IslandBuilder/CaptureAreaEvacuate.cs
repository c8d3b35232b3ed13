using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CaptureAreaEvacuate : CaptureArea
{
	[SerializeField]
	AudioSource helicopterAudioSource;

    // NOTICE THIS SHOULD ONLY BE CALLED FROM THE UI EVENTS WHEN ITEM SHOULD BE EVACUATED
    public void EvacuateEndCallback()
	{
		IsObjectiveActive = false;
		MissionController.Instance.NoticeStatusChanges(); // Add status change made manually for UI to update
		MissionController.Instance.NoticeEvacuationStarted();
		StartCoroutine (evacuateCoroutine ());
	}

	/// <summary>
	/// The sequence takes 11.75 s. The animation is added at 0.75 s and pitch dips to 0.85 over 2 s
	/// from 2 s. Pitch recovers from 5.75 s, and the fade-out runs over the final 4.5 s before the
	/// objective ends.
	/// </summary>
	private IEnumerator evacuateCoroutine()
	{
		playerController.disablePlayer (false);
		playerHealthHandler.setGodMode (true);

		if (helicopterAudioSource != null)
		{
			helicopterAudioSource.Play ();
			StartCoroutine (HelicopterAudioFade (true, 2.75f, helicopterAudioSource));
		}

		yield return new WaitForSeconds (.75f);

		LevelController.Instance.player.AddComponent<HelicopterEvacuationAnimationHandler>();

		yield return new WaitForSeconds (1.25f); // First slow down period

		StartCoroutine (CaptureAreaEvacuate.HelicopterPitchFade (1f, 0.85f, 2f, helicopterAudioSource));

		yield return new WaitForSeconds (3.75f); // Second speed up period - add some more so we get more time to load platforms

		StartCoroutine (CaptureAreaEvacuate.HelicopterPitchFade (0.85f, 1f, 2f, helicopterAudioSource));

		yield return new WaitForSeconds (1.5f);

		if (helicopterAudioSource != null)
		{			
			StartCoroutine (HelicopterAudioFade (false, 4.5f, helicopterAudioSource));
		}

		yield return new WaitForSeconds (4.5f);

        StandardEndObjectiveCallback ();
	}

	public static IEnumerator HelicopterPitchFade(float startPitch, float endPitch, float fadeTime, AudioSource audioSource)
	{
		float t = 0;
		while(t < fadeTime) {
			t += Time.deltaTime;
			// The last frame can push t past fadeTime; Lerp clamps, so the value ends exactly on
			// target.
			audioSource.pitch = Mathf.Lerp (startPitch, endPitch, t / fadeTime);
			yield return new WaitForEndOfFrame ();
		}
	}

	public static IEnumerator HelicopterAudioFade(bool fadeIn, float fadeTime, AudioSource audioSource)
	{
		float t = 0;
		while (t < fadeTime) {
			t += Time.deltaTime;

			if (fadeIn) {
				audioSource.volume = Mathf.Lerp (0, 1f, t / fadeTime);
			} else {
				audioSource.volume = Mathf.Lerp (1, 0f, t / fadeTime);
			}
			yield return new WaitForEndOfFrame ();
		}
	}
}
