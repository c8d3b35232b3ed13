/*
 * Tests button sounds drawn from SoundConfig's pool, the level's calm and combat music with its
 * fades, and muting by the sound options. xUnit calls Dispose after each test. Dispose resets the
 * frame loop and deletes and saves PlayerPrefs, so sound options stored by one test cannot reach
 * the next. MenuJobsTests.Loading supplies the GameData every test starts from.
 */
using System;
using Game.Tests;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using Xunit;
using static Game.Tests.Inspector;

// The audio jobs: a button's sound from SoundConfig's pool, the level's calm and combat music, and the sound settings that keep them silent.
public class AudioJobsTests : IDisposable
{
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	/// <summary>A button with the given sound, as the menu's buttons have theirs; returns the pooled source of the sound.</summary>
	static AudioSource ClickButton(SoundIds sound)
	{
		var button = Add<DelayedButton>("Button");
		Set(button.gameObject.AddComponent<ButtonSound>(), "sound", sound);
		// One frame runs so the new components are ready before the click.
		FrameLoop.Step();
		button.OnPointerClick(new PointerEventData(EventSystem.current));
		// Assert.Single requires exactly one pooled source for the sound, and returns it.
		return Assert.Single(ListConfig<SoundSpecs, SoundIds>.getSpecs(sound).sources);
	}

	[Fact]
	public void ButtonSoundPlaysThePooledSourceOfItsSoundInItsMixerGroup()
	{
		MenuJobsTests.Loading();
		AudioSource source = ClickButton(SoundIds.SOUND_VICTORY_PANEL);
		Assert.True(source.isPlaying);
		Assert.False(source.mute);
		Assert.Same(Resources.Load<AudioClip>("Audio/SOUND_VICTORY_PANEL"), source.clip);
		Assert.Same(Resources.Load<AudioMixerGroup>("Audio/MainMixer/Sfx"), source.outputAudioMixerGroup);
	}

	/// <summary>The level's music on the LevelController's object, a planet with calm and combat music.</summary>
	static (AudioSource calm, AudioSource combat) LevelMusic(GameData gameData)
	{
		// Setting level 0 and the campaign's first mission makes getSessionPlanet give the planet
		// that the LevelSpecs below is keyed by.
		gameData.setSessionDataForLevel(0, gameData.getCampaign().GetFirstMission());
		var clips = new LevelSpecs { id = gameData.getSessionPlanet(), calmMusic = new AudioClip { length = 60f }, combatMusic = new AudioClip { length = 60f } };
		Add<LevelConfig>("LevelConfig", "specs", new[] { clips });
		LevelController level = Add<LevelController>("LevelController");
		Set(level.gameObject.AddComponent<LevelMusic>(), "explorationGroup", new AudioMixerGroup(), "combatGroup", new AudioMixerGroup());
		Add<LevelInfo>("LevelInfo");
		// After two frames the music sources on the controller's object are found by matching each
		// one's clip.
		FrameLoop.Run(2);
		AudioSource[] sources = level.GetComponents<AudioSource>();
		return (Array.Find(sources, s => s.clip == clips.calmMusic), Array.Find(sources, s => s.clip == clips.combatMusic));
	}

	[Fact]
	public void LevelMusicPlaysTheCalmMusicOutOfCombatAndFadesOutWhenTheGameStopsAndTheResultsMusicFadesIn()
	{
		GameData gameData = MenuJobsTests.Loading();
		var (calm, combat) = LevelMusic(gameData);
		// After 30 frames both tracks are playing, out of combat: calm at full volume and combat
		// at 0.
		FrameLoop.Run(30);
		Assert.True(calm.isPlaying && combat.isPlaying);
		Assert.Equal(1f, calm.volume);
		Assert.Equal(0f, combat.volume);

		LevelController.Instance.gameRunning = false;
		// Stopping the game fades the calm music to zero within 31 frames.
		FrameLoop.Run(31);
		Assert.True(calm.volume <= 0f);

		var jingle = new AudioClip { length = 60f };
		Add<PlayMusic>("Results", "music", jingle, "group", new AudioMixerGroup(), "fadeIn", true);
		// With fadeIn the jingle starts below 0.1 after one frame and reaches 1, to three
		// decimals, after 65 more.
		FrameLoop.Step();
		AudioSource results = AudioManager.Instance._musics.Find(m => m.clip == jingle);
		Assert.True(results.isPlaying && results.volume < 0.1f);
		FrameLoop.Run(65);
		Assert.Equal(1f, results.volume, 3);
	}

	[Fact]
	public void SoundsAndMusicTurnedOffStaySilent()
	{
		GameData gameData = MenuJobsTests.Loading();
		// Both options are turned off here. The later call with (true, false) unmutes the click
		// but leaves the calm music muted, so the first argument governs sounds and the second
		// governs music.
		gameData.setSoundOptions(false, false);
		var engine = Add<TurnOffAudioSourceIfSfxAreOff>("Engine", "AudioSourceReference", new GameObject("EngineSound").AddComponent<AudioSource>());
		AudioSource click = ClickButton(SoundIds.SOUND_VICTORY_PANEL);
		var (calm, combat) = LevelMusic(gameData);
		var turret = new GameObject("Turret").AddComponent<AudioSource>();
		turret.clip = new AudioClip();
		turret.loop = true;
		turret.Play();
		Add<ChangeAudioSourceVolumeOnPlayerDistance>("TurretSound", "AudioSourceToAlterVolume", turret, "ParentTransform", turret.transform);
		LevelController.Instance.player = new GameObject("Player");
		LevelController.Instance.enabled = false; // its checks of the player are not this test's
		FrameLoop.Step();
		Assert.True(click.mute && calm.mute && combat.mute);
		Assert.False(engine.AudioSourceReference.enabled);
		// With sounds off, the distance-driven turret sound is held at volume 0.
		Assert.Equal(0f, turret.volume);

		gameData.setSoundOptions(true, false);
		Assert.False(click.mute);
		Assert.True(calm.mute);
	}
}
