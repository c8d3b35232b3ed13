/*
 * Keeps one persistent AudioManager that plays, mutes and stops sound effects and music through
 * AudioSource objects resolved from SoundSpecs configs. Callers go through Instance. The id-based
 * overloads look up specs with ListConfig, pick a random entry of specs.sounds and pass the source
 * to the AudioSource overloads. Those overloads apply the GameData mute settings and record the
 * source in _sounds or _musics. The lists let settingsChanged re-mute everything and let stopSound
 * find sources by name, and _sounds is pruned every five seconds and on each scene load. Start
 * pushes the saved volume and mute levels into the mixer in decibels.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and null until then, so Instance can return null before any manager
    /// has woken.
    /// </summary>
    private static AudioManager instance = null;

	public AudioMixer AudioMixerRef;
    /// <summary>
    /// Sound-effect sources started through playSound; entries can be destroyed or already
    /// finished, so readers check for null and Update prunes them.
    /// </summary>
    public List<AudioSource> _sounds;
    /// <summary>
    /// Music sources started through playMusic; in this class entries are only added to this list.
    /// </summary>
    public List<AudioSource> _musics;
    /// <summary>
    /// Time of the last prune of _sounds; Update compares it with Time.time so the cleanup runs
    /// every five seconds.
    /// </summary>
    private float _cleanUpStamp;

    // Sound log system for gameDesigners
    private List<String> UsedSoundIds = new List<string>();
    // Make it true to save a file to ur device at persistentDataPath folder
    private bool SoundLogging = false;

    public static AudioManager Instance
    {
        get { return instance; }
    }

    void Awake() 
    {
        // Unity's object test also treats a destroyed instance as absent. The first manager keeps
        // the role and survives scene loads, and any later one destroys its own GameObject.
        if (!instance)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
            
            _sounds = new List<AudioSource>();
            
            _musics = new List<AudioSource>();
            
            _cleanUpStamp = Time.time;

            // Used SoundId Logger
            if (SoundLogging)
            {
                // Restores ids logged in earlier sessions, so playSound only appends ids that are
                // new.
                LoadSoundListFromFile();
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        // Only the kept instance clears the static reference; destroyed duplicates leave it alone.
        if (instance.gameObject == gameObject)
        {
            instance = null;
        }
    }

	/// <summary>
	/// Reapplies the current GameData sound and music switches to every tracked source, skipping
	/// entries that were already destroyed.
	/// </summary>
	public void settingsChanged() {
		foreach(AudioSource a in _sounds) {
			if(a != null)
				a.mute = !GameData.Instance.isSoundEnabled();
		}
		foreach(AudioSource a in _musics) {
			if(a != null)
				a.mute = !GameData.Instance.isMusicEnabled();
		}
	}

	public void playMusic(SoundIds id) {
		SoundSpecs specs = ListConfig<SoundSpecs, SoundIds>.getSpecs(id);
		// Picks one configured entry at random; the int overload of Random.Range excludes its
		// upper bound, so the index runs from 0 to Length - 1.
		playMusic(specs.getSource(specs.sounds[UnityEngine.Random.Range(0, specs.sounds.Length)]));
	}

	public void playMusic(AudioSource music) {
		
		if(music.outputAudioMixerGroup == null)
			Debug.LogWarning("Playing " + music + " which doesn't use AudioMixer");
		
		// Mute is set before Play so a disabled music setting holds from the first frame.
		music.mute = !GameData.Instance.isMusicEnabled();
		
		_musics.Add(music);
		
		music.Play();
	}

    public void playSoundLoop(SoundIds id)
    {
        // SOUND_NONE is a no-op in every id-based entry point.
        if (id == SoundIds.SOUND_NONE)
            return;

        playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(id), true);
    }

    public void stopSoundLoop(SoundIds id)
    {
        if (id == SoundIds.SOUND_NONE)
            return;

        stopSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(id), true);
    }

    public void playSound(SoundIds id) 
    {
        if (id == SoundIds.SOUND_NONE)
            return;

        // Each id is logged once, and the whole list is rewritten to disk whenever a new id
        // appears.
        if (SoundLogging && !UsedSoundIds.Contains(id.ToString()))
        {
            UsedSoundIds.Add(id.ToString());
            SaveSoundListToFile();
        }

        playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(id));
    }

    public void playSoundAttenuated(SoundIds id, Transform Target, float AttenuationPercentToUse = 0.0f)
    {
        if (id == SoundIds.SOUND_NONE)
            return;

        if (SoundLogging && !UsedSoundIds.Contains(id.ToString()))
        {
            UsedSoundIds.Add(id.ToString());
            SaveSoundListToFile();
        }

        if (Target != null)
        {
            float AttToUse;

            // A value of 0 means the volume is derived from the distance to the player, so callers
            // cannot ask for silence this way.
            if (AttenuationPercentToUse == 0.0f)
            {
                float MinAttenuationStart = 2.0f;
                float MaxAttenuationStart = 20.0f;

                float MaxPercent = MaxAttenuationStart * MaxAttenuationStart ;
                float MinPercent = MinAttenuationStart * MinAttenuationStart;

                float DistanceBetween = (Target.position - LevelController.Instance.player.transform.position).sqrMagnitude;
      
                // Works on squared distances. At 10 units the squared distance is 100, so 400 -
                // 100 = 300, which stays inside 4..400 and gives 300 / 400 = 0.75. At about 19.9
                // units or more the clamp floors it at 4 / 400 = 0.01, and at 0 units the result
                // is 1.
                AttToUse = Mathf.Clamp(MaxPercent - DistanceBetween, MinPercent, MaxPercent ) / MaxPercent;
            }
            else
            {
                AttToUse = AttenuationPercentToUse;
            }

            // Make sound located in distance Louder then Clibrated
            playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(id), false, AttToUse * 1.3f);
        }
        else
        {
            // Without a target the sound plays at volume 1.
            playSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(id), false, 1f);
        }
    }

	public void playSound(SoundSpecs specs, bool IsLoop = false, float Att = 1.0f)
    {
		 if (specs == null)
             return;
		
		// Loop and volume are set on the chosen source before playback starts.
		AudioSource sound = specs.getSource(specs.sounds[UnityEngine.Random.Range(0, specs.sounds.Length)]);

        if (IsLoop)
        {
            // Loop is only switched on here; stopSound with IsLoop switches it off again on all of
            // the spec's sources.
            sound.loop = true;
        }
        // Volume is overwritten on every call, so the level from an earlier attenuated play does
        // not carry over.
        sound.volume = Att;
        
        playSound(sound, specs.Pitch, specs.PitchShiftRangeFrom, specs.PitchShiftRangeTo, specs);
	}

    public void playSound(AudioSource sound, float Pitch = 1.0f, float PitchShiftRangeFrom = 1f, float PitchShiftRangeTo = 1.0f,  SoundSpecs specs = null)
    {
		if(sound.outputAudioMixerGroup == null)
			Debug.LogWarning("Playing " + sound + " which doesn't use AudioMixer");

		sound.mute = !GameData.Instance.isSoundEnabled();

        _sounds.Add(sound);

        float FinalPitch = Pitch;

        // The random shift applies only when the range differs from 1..1. For example, Pitch 1.2
        // with a roll of 0.9 gives 1.08.
        if (PitchShiftRangeFrom != 1.0f || PitchShiftRangeTo != 1.0f)
        {
            float PitchToAdd = UnityEngine.Random.Range(PitchShiftRangeFrom, PitchShiftRangeTo);

            FinalPitch *= PitchToAdd;
        }
        // When the final pitch is exactly 1, the source keeps whatever pitch it already had.
        if(FinalPitch != 1)
            sound.pitch = FinalPitch;

        sound.Play();
    }

    public void stopSound(SoundIds id)
    {
        if (id == SoundIds.SOUND_NONE)
            return;
        
        stopSound(ListConfig<SoundSpecs, SoundIds>.getSpecs(id));
    }
    
    public void stopSound(SoundSpecs specs, bool IsLoop = false)
    {
        // Picks a random entry the same way playSound does, and uses its source's name to find
        // tracked copies.
        AudioSource sound = specs.getSource(specs.sounds[UnityEngine.Random.Range(0, specs.sounds.Length)]);

        if (IsLoop)
        {
            foreach (AudioSource source in specs.sources)
            {
                source.loop = false;
            }
        }
        
        stopSound(sound, specs);
	}

	public void stopSound(AudioSource sound, SoundSpecs specs = null)
	{
	    // Matches by name substring, so any tracked source whose name contains this one's name
	    // also matches.
	    List<AudioSource> selectedSounds = _sounds.FindAll(x => x.name.Contains(sound.name));
	    
	    if (selectedSounds.Count > 0)
	    {
	        foreach (AudioSource selectedSound in selectedSounds)
	        {
	            // With specs given, only matches that are among specs.sources are stopped; without
	            // specs, every name match stops.
	            if (specs != null)
	            {
	                foreach (AudioSource source in specs.sources)
	                {
	                    if (selectedSound == source)
	                    {
	                        selectedSound.Stop();
	                    }
	                }
	            }
	            else
	            {
                    selectedSound.Stop();
	            }
	        }
	    }
	}

	void OnEnable()	{
		// Paired with the unsubscribe in OnDisable, so a disabled manager gets no scene callbacks.
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnLevelFinishedLoading;
	}
	
	void OnDisable() {
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnLevelFinishedLoading;
	}
	
	void OnLevelFinishedLoading (Scene scene, LoadSceneMode mode)
	{
		// Runs backwards so RemoveAt does not shift entries not yet visited. Every sound effect is
		// stopped and dropped on each scene load, while _musics is left untouched.
		for (int i = _sounds.Count - 1; i >= 0; i--) {
			if(_sounds[i] != null && _sounds[i].isPlaying)
				_sounds[i].Stop();
			_sounds.RemoveAt(i);
		}
	}

    void Start()
    {

		float msx = GameData.Instance.GetMsxVolume();
		
		// Mixer parameters take decibels; music is mapped over a 30 dB range and effects over a 20
		// dB range.
		AudioMixerRef.SetFloat("MsxVolume", FloatToDb(msx, 30));

		float sfx = GameData.Instance.GetSfxVolume();
		
		AudioMixerRef.SetFloat("SfxVolume", FloatToDb(sfx, 20));
		
		// Mute is expressed as a mixer level: enabled maps 1 to 0 dB, and disabled maps 0 to -80
		// dB.
		AudioMixerRef.SetFloat("MuteMsx",  instance.FloatToDb(GameData.Instance.isMusicEnabled()? 1 : 0, 30));
		AudioMixerRef.SetFloat("MuteSfx",  instance.FloatToDb(GameData.Instance.isSoundEnabled()? 1 : 0, 30));
    }

    void Update()
    {
        // Destroyed or finished sources are dropped at most once every five seconds rather than
        // every frame.
        if (Time.time - _cleanUpStamp > 5) {
            _cleanUpStamp = Time.time;
            for (int i = _sounds.Count - 1; i >= 0; i--) {
                if(_sounds[i] == null || !_sounds[i].isPlaying)
                    _sounds.RemoveAt(i);
            }
        }
    }

    const string _playerPath = "/SoundsUsed.dat";

    private void SaveSoundListToFile()
    {
        // One id per line in persistentDataPath; LoadSoundListFromFile reads this file back.
        File.WriteAllLines(Application.persistentDataPath + _playerPath, UsedSoundIds.ToArray());

        if (SoundLogging)
        {
            SaveSoundsAsTxt();
        }
    }

	private void LoadSoundListFromFile()
	{
		if (File.Exists(Application.persistentDataPath + _playerPath))
		{
            UsedSoundIds = new List<String>(File.ReadAllLines(Application.persistentDataPath + _playerPath));
		}
	}

    void SaveSoundsAsTxt()
    {
        string path = Path.Combine(Application.persistentDataPath, "SoundsUsedList.txt");

        string content = string.Empty;
        
        foreach (string x in UsedSoundIds)
        {
            content += x + "\n";
        }
        File.WriteAllText(path, content);
    }

    /// <summary>
    /// Maps a 0..1 value to decibels. Above 0.01 the result is value * range - range, so 0.5 with
    /// range 30 gives -15 and 1 gives 0. At 0.01 or below an 80 dB scale is used, so 0 gives -80.
    /// </summary>
    public float FloatToDb(float value, float maxDbRange = 30f)
    {
        float rightVolume;
        
        if (value > 0.01)
        {
            rightVolume = (value * maxDbRange) - maxDbRange;
        }
        else
        {
            rightVolume = (value * 80) - 80;
        }

        return rightVolume;
    }
}
