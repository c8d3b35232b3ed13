/*
 * Enables or disables one AudioSource to match the GameData sound setting. This happens on every
 * enable and, when ConstantCheck is set, again each real-time second through a coroutine that
 * OnDisable stops.
 */
using System.Collections;
using UnityEngine;

public class TurnOffAudioSourceIfSfxAreOff : MonoBehaviour
{
    [Tooltip("Will check for sfx state change every second")]
    public bool ConstantCheck;
    public AudioSource AudioSourceReference;

    private Coroutine SoundCheckCoroutine;


    public void OnEnable()
    {
        SettingVolume();

        if (ConstantCheck)
        {
            SoundCheckCoroutine = StartCoroutine(ConstantSoundStateCheck());
        }
    }

    public void OnDisable()
    {
        if (SoundCheckCoroutine != null)
        {
            StopCoroutine(SoundCheckCoroutine);
        }
    }
    
    public void SettingVolume()
    {
        if (AudioSourceReference != null)
        {
            AudioSourceReference.enabled = GameData.Instance.isSoundEnabled();
        }
    }
    
    IEnumerator ConstantSoundStateCheck()
    {
        // The loop also ends by itself if ConstantCheck is cleared at runtime.
        while (ConstantCheck)
        {
            yield return CoroutineUtils.Realtime.WaitFor1000Ms;

            SettingVolume();
        }
    }
}
