/*
 * Plays the parachute open and land clips as one-shots on MainAudioSource, so the two sounds can
 * overlap.
 */
using UnityEngine;

public class ParachuteLandingAnimationAudioHandler : MonoBehaviour {

    public AudioSource MainAudioSource;
    public AudioClip ParachuteOpenAudioClip;
    public AudioClip ParachuteLandAudioClip;

    public void ParachuteOpenSound()
    {
        MainAudioSource.PlayOneShot(ParachuteOpenAudioClip);
    }

    public void ParachuteLandSound()
    {
        MainAudioSource.PlayOneShot(ParachuteLandAudioClip);
    }
}
