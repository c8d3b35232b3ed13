/*
 * An asset that names the sound ids to play on enable and on disable. Both default to SOUND_NONE.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Enable Disable Sound Config", menuName = "Scriptable Object Variables/EnableDisableSoundConfig")]
public class ScriptableObjectEnableDisableSoundConfig : ScriptableObject
{
    public SoundIds EnableSoundId = SoundIds.SOUND_NONE;
    public SoundIds DisableSoundId = SoundIds.SOUND_NONE;
}
