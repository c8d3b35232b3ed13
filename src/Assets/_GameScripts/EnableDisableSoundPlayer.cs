/*
 * Plays the configured sound when the object is enabled and again when it is disabled. Playback is
 * skipped for SOUND_NONE or when no AudioManager instance exists.
 */
using UnityEngine;

public class EnableDisableSoundPlayer : MonoBehaviour
{
    public ScriptableObjectEnableDisableSoundConfig EnableDisableSoundConfig;

    private void OnEnable()
    {
        if(AudioManager.Instance == null)
        {
            return;
        }

        if (EnableDisableSoundConfig.EnableSoundId != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(EnableDisableSoundConfig.EnableSoundId);
        }
    }

    private void OnDisable()
    {
        if (AudioManager.Instance == null)
        {
            return;
        }

        if (EnableDisableSoundConfig.DisableSoundId != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(EnableDisableSoundConfig.DisableSoundId);
        }
    }
}
