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
		FrameLoop.Step();
		button.OnPointerClick(new PointerEventData(EventSystem.current));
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
		gameData.setSessionDataForLevel(0, gameData.getCampaign().GetFirstMission());
		var clips = new LevelSpecs { id = gameData.getSessionPlanet(), calmMusic = new AudioClip { length = 60f }, combatMusic = new AudioClip { length = 60f } };
		Add<LevelConfig>("LevelConfig", "specs", new[] { clips });
		LevelController level = Add<LevelController>("LevelController");
		level.gameObject.AddComponent<LevelMusic>();
		Add<LevelInfo>("LevelInfo");
		FrameLoop.Run(2);
		AudioSource[] sources = level.GetComponents<AudioSource>();
		return (Array.Find(sources, s => s.clip == clips.calmMusic), Array.Find(sources, s => s.clip == clips.combatMusic));
	}

	[Fact]
	public void LevelMusicPlaysTheCalmMusicOutOfCombatAndFadesBothOutWhenTheGameStops()
	{
		GameData gameData = MenuJobsTests.Loading();
		var (calm, combat) = LevelMusic(gameData);
		FrameLoop.Run(30);
		Assert.True(calm.isPlaying && combat.isPlaying);
		Assert.Equal(1f, calm.volume);
		Assert.Equal(0f, combat.volume);

		LevelController.Instance.gameRunning = false;
		FrameLoop.Run(31);
		Assert.True(calm.volume <= 0f);
	}

	[Fact]
	public void SoundsAndMusicTurnedOffStaySilent()
	{
		GameData gameData = MenuJobsTests.Loading();
		gameData.setSoundOptions(false, false);
		var engine = Add<TurnOffAudioSourceIfSfxAreOff>("Engine", "AudioSourceReference", new GameObject("EngineSound").AddComponent<AudioSource>());
		AudioSource click = ClickButton(SoundIds.SOUND_VICTORY_PANEL);
		var (calm, combat) = LevelMusic(gameData);
		Assert.True(click.mute && calm.mute && combat.mute);
		Assert.False(engine.AudioSourceReference.enabled);

		gameData.setSoundOptions(true, false);
		Assert.False(click.mute);
		Assert.True(calm.mute);
	}
}
