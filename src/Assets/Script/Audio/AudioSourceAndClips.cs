/*
 * A serializable setting that plays a random clip from a list through one AudioSource, with
 * randomized volume and pitch. PlaySound picks the clip through RandomizeNextSound, which avoids
 * repeating the index held in the caller-owned last-index reference. It then sets volume and pitch
 * within the configured ranges and plays the clip with PlayOneShot.
 */
using UnityEngine;

[System.Serializable]
public class AudioSourceAndClips
{
    public AudioSource AudioSourceRef;
    public AudioClip[] AudioClipsRef;
    /// <summary>
    /// Min and max default to 1, so volume and pitch stay fixed unless the ranges are widened.
    /// </summary>
    public float MinVolumeRange = 1;
    public float MaxVolumeRange = 1;
    public float MinPitchRange = 1;
    public float MaxPitchRange = 1;


    public static void PlaySound(AudioSourceAndClips audioSourceAndClipsConfiguration, ref int soundToPlayIndexVariable, ref int lastIndexToPlayStaticVariable)
    {
        // Randomize Next Sound if Needed
        RandomizeNextSound(audioSourceAndClipsConfiguration, ref soundToPlayIndexVariable, ref lastIndexToPlayStaticVariable);

        // Randomize Volume & Pitch If needed
        audioSourceAndClipsConfiguration.AudioSourceRef.volume = Random.Range(audioSourceAndClipsConfiguration.MinVolumeRange, audioSourceAndClipsConfiguration.MaxVolumeRange);
        audioSourceAndClipsConfiguration.AudioSourceRef.pitch = Random.Range(audioSourceAndClipsConfiguration.MinPitchRange, audioSourceAndClipsConfiguration.MaxPitchRange);
        // Play This Sound
        audioSourceAndClipsConfiguration.AudioSourceRef.PlayOneShot(audioSourceAndClipsConfiguration.AudioClipsRef[soundToPlayIndexVariable]);
    }

    private static void RandomizeNextSound(AudioSourceAndClips audioSourceAndClipsConfiguration, ref int soundToPlayIndexVariable, ref int lastIndexToPlayStaticVariable)
    {
        // With two or more clips it rerolls until the index differs from the last one; with a
        // single clip it uses index 0.
        if (audioSourceAndClipsConfiguration.AudioClipsRef.Length > 1)
        {
            do
            {
                soundToPlayIndexVariable = Random.Range(0, audioSourceAndClipsConfiguration.AudioClipsRef.Length);
            }
            while (soundToPlayIndexVariable == lastIndexToPlayStaticVariable);
        }
        else
        {
            soundToPlayIndexVariable = 0;
        }
        lastIndexToPlayStaticVariable = soundToPlayIndexVariable;
    }
}
