using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

//The UI option for volume is a slider ranging from 0 to 1, so the dB value needs to be adjusted accordingly.
public class OptionsPanelAudioSlidersHandler : MonoBehaviour
{
    public Slider MsxSlider;
    public Slider SfxSlider;

    /// <summary>
    /// Exposed mixer parameters must be named "MsxVolume" and "SfxVolume".
    /// </summary>
    public AudioMixer AudioMixer; //Set the reference to the Main Mixer in the Inspector

    public Image MsxMuteImage;
    public Image SfxMuteImage;

    //Adding slider sounds
    float LastSfxSliderSoundPlayedTime;
    bool StartSettingUpdated = false;

    public void SaveMsxAndSfxSliders()
    {
        GameData.Instance.savePlayerData();
    }

    /// <summary>
    /// Changes are kept in memory only; SaveMsxAndSfxSliders writes them to storage.
    /// </summary>
    public void MsxSliderValueChanged(float value) //reference that is sent to Slider.onValueChanged
    {
        GameData.Instance.SetMsxVolume(value);
        AudioMixer.SetFloat("MsxVolume", AudioManager.Instance.FloatToDb(value, 30f));
    }

    public void SfxSliderValueChanged(float value) //reference that is sent to Slider.onValueChanged
    {
        GameData.Instance.SetSfxVolume(value);
        AudioMixer.SetFloat("SfxVolume", AudioManager.Instance.FloatToDb(value, 20f));

        //Adding slider sounds
        float sfxSliderSoundPlayedTime = Time.realtimeSinceStartup;
        // The first call is silent because it may come from Start setting the slider. After that,
        // feedback plays at most every 0.2s of real time, which also works while timeScale is 0.
        if (StartSettingUpdated && (sfxSliderSoundPlayedTime - LastSfxSliderSoundPlayedTime) >= 0.2f)
        {
            AudioManager.Instance.playSound(SoundIds.SOUND_PLAYER_WEAPON);
            LastSfxSliderSoundPlayedTime = sfxSliderSoundPlayedTime;
        }

        StartSettingUpdated = true;
    }

    void Start()
    {
        float msxHandleLoadedValue = GameData.Instance.GetMsxVolume();
        // Setting value fires onValueChanged only when it differs, so the mixer is also set
        // directly below.
        MsxSlider.value = msxHandleLoadedValue;

        float sfxHandleLoadedValue = GameData.Instance.GetSfxVolume();
        SfxSlider.value = sfxHandleLoadedValue;

        //Update the mixer
        AudioMixer.SetFloat("MsxVolume", AudioManager.Instance.FloatToDb(msxHandleLoadedValue, 30f));
        AudioMixer.SetFloat("SfxVolume", AudioManager.Instance.FloatToDb(sfxHandleLoadedValue, 20f));

        UpdateMuteImages();
    }

    public void UpdateMuteImages()
    {
        MsxMuteImage.gameObject.SetActive(!GameData.Instance.isMusicEnabled());
        SfxMuteImage.gameObject.SetActive(!GameData.Instance.isSoundEnabled());
    }

    public void ToggleMsxMute()
    {
        // setSoundOptions takes sound first, then music; each toggle passes the other flag
        // unchanged.
        GameData.Instance.setSoundOptions(GameData.Instance.isSoundEnabled(), !GameData.Instance.isMusicEnabled());
        UpdateMuteImages();
    }

    public void ToggleSfxMute()
    {
        GameData.Instance.setSoundOptions(!GameData.Instance.isSoundEnabled(), GameData.Instance.isMusicEnabled());
        UpdateMuteImages();
    }
}
