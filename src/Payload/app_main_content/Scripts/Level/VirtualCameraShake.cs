/*
 * Shakes a Cinemachine virtual camera by setting the amplitude and frequency gains of its Perlin
 * noise component for a given time, optionally fading them out, then restoring the default gains.
 * Each SetCameraShake call cancels the running shake and starts a new coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

public class VirtualCameraShake : MonoBehaviour
{
	public CinemachineVirtualCamera CinemachineVirtualCameraRef;

	private CinemachineBasicMultiChannelPerlin cinemachineBasicMultiChannelPerlin;
	private float defaultAmplitudeGain, defaultFrequencyGain;
	private float shakeAmplitudeGain, shakeFrequencyGain;
	private float shakeTime;
	private bool shakeFading;
	Coroutine shakeCoroutine;

	// Start is called before the first frame update
	void Start()
	{
		if (CinemachineVirtualCameraRef != null)
		{
			// The camera must carry a CinemachineBasicMultiChannelPerlin; otherwise this stays
			// null and later shake calls throw.
			cinemachineBasicMultiChannelPerlin = CinemachineVirtualCameraRef.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
		}
	}

	public void SetCameraShake(float amplitude, float freq, float time = -1f, bool fading = false)
	{
		shakeAmplitudeGain = amplitude;
		shakeFrequencyGain = freq;
		// A negative time, which is the default, means a 60-second shake.
		shakeTime = time < 0 ? 60f : time;
		shakeFading = fading;

		if (shakeCoroutine != null)
		{
			StopCoroutine(shakeCoroutine);
		}

		shakeCoroutine = StartCoroutine(Shake());
	}

	public void StopCameraShake ()
	{
		if(shakeCoroutine != null)
        {
			StopCoroutine(shakeCoroutine);
			// Nothing is restored when no shake was ever started.
			cinemachineBasicMultiChannelPerlin.m_AmplitudeGain = defaultAmplitudeGain;
			cinemachineBasicMultiChannelPerlin.m_FrequencyGain = defaultFrequencyGain;
		}
	}

	private IEnumerator Shake()
	{
		float t = 0;
		cinemachineBasicMultiChannelPerlin.m_AmplitudeGain = shakeAmplitudeGain;
		cinemachineBasicMultiChannelPerlin.m_FrequencyGain = shakeFrequencyGain;

		while (t < shakeTime)
		{
			t += Time.deltaTime;
			if (shakeFading)
			{
				// Linear fade example: for a 2-second shake at amplitude 4, the gain at t = 1 is
				// halfway to the default, which is 2 when the default is 0.
				cinemachineBasicMultiChannelPerlin.m_AmplitudeGain = Mathf.Lerp(shakeAmplitudeGain, defaultAmplitudeGain, t / shakeTime);
				cinemachineBasicMultiChannelPerlin.m_FrequencyGain = Mathf.Lerp(shakeFrequencyGain, defaultFrequencyGain, t / shakeTime);
			}
			yield return new WaitForEndOfFrame();
		}

		// Reached when the time runs out. This class never assigns the default gains, so they are
		// 0.
		cinemachineBasicMultiChannelPerlin.m_AmplitudeGain = defaultAmplitudeGain;
		cinemachineBasicMultiChannelPerlin.m_FrequencyGain = defaultFrequencyGain;
	}

}
