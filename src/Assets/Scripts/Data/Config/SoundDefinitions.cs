/*
 * Describes one sound: its clips, mixer group and pitch range, plus AudioSources filled in at
 * runtime. getSource hands the sources out in turn and puts the requested clip on the one it
 * returns.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class SoundSpecs : IListItem<SoundIds>
{
    public AudioClip[] sounds;
    [HideInInspector]
    public AudioSource[] sources;
    private int _currentIndex = 0;

    public AudioMixerGroup audioMixerGroup;
    public float Pitch = 1f;
    public float PitchShiftRangeFrom = 1.0f;
    public float PitchShiftRangeTo = 1.0f;

    public AudioSource getSource(AudioClip clip)
    {
        // The index advances before use, so with three sources, calls return sources 1, 2, 0, 1
        // and so on.
        _currentIndex += 1;

        if(_currentIndex >= sources.Length)
            _currentIndex = 0;

        sources[_currentIndex].clip = clip;

        return sources[_currentIndex];
    }
}
