/*
 * Only stores settings: an AudioSource, a resume flag, and a target volume limited to 0..1 in the
 * inspector.
 */
using UnityEngine;

public class TurnOnOffAudioSourceOnPause: MonoBehaviour
{
    public AudioSource AudioSourceReference;

    [Tooltip("For Use with Change Audio Source Volume On Player Distance Script")]
    public bool DoNotChangeVolumeOnResume;
    
    [Range(0.0f, 1.0f)]
    public float TargetVolume;
}
