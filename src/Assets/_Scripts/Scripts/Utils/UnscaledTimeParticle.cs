/*
 * Keeps a particle system animating while the game is paused. Awake seeds it from the time since
 * level load times 17, and while timeScale is below 0.01 Update advances it by unscaled frame
 * time, including children and without restarting.
 */
using UnityEngine;

public class UnscaledTimeParticle : MonoBehaviour
{
    private void Awake ()
	{
        GetComponent<ParticleSystem>().randomSeed = (uint)Mathf.RoundToInt(Time.timeSinceLevelLoad*17.0f);
	}

	private void Update ()
	{
	    if (Time.timeScale < 0.01f)
	    {
	        GetComponent<ParticleSystem>().Simulate(Time.unscaledDeltaTime, true, false);
    	}
	}
}
