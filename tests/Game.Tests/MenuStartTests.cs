using System.Linq;
using Game.Tests;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The menu's screens from the start: the settings panel (sound, music, language, sign-in, support and terms), the menu tutorials, ads.
public class MenuStartTests
{
	/// <summary>Taps the named button that the menu shows (under the named object, if one is given), as a finger does.</summary>
	static void Press(string name, string under = null)
	{
		Resources.FindObjectsOfTypeAll<Button>().First(b => b.name == name && b.gameObject.activeInHierarchy && (under == null || b.transform.parent.name == under)).OnPointerClick(null);
		FrameLoop.Run(10);
	}

	static T Find<T>(string name) where T : Component
	{
		return Resources.FindObjectsOfTypeAll<T>().First(c => c.name == name && c.gameObject.scene.IsValid());
	}

	/// <summary>The game started again on the saved profile, in the menu.</summary>
	static MenuStateManager Started()
	{
		Scenes.Start();
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "MainMenu" && Object.FindObjectOfType<MenuStateManager>() != null, 900);
		FrameLoop.Run(60);
		return Object.FindObjectOfType<MenuStateManager>();
	}

	[Fact]
	public void SoundAndMusicSwitchedOffAndBackAndTheSlidersMovedAreFoundOnTheNextStart()
	{
		string folder = PlayTests.Folder();
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Press("SettingsButton");
			Press("SoundButton");
			Press("MusicButton");
			Assert.True(Find<Image>("SoundMuteImage").gameObject.activeSelf && Find<Image>("MusicMuteImage").gameObject.activeSelf);
			Press("MusicButton");
			Find<Slider>("MusicSlider").value = 0.25f;
			Find<Slider>("SoundSlider").value = 0.5f;
			FrameLoop.Step();
		}, folder);
		PlayTests.Fresh(() =>
		{
			Started();
			Press("SettingsButton");
			Assert.False(GameData.Instance.isSoundEnabled());
			Assert.True(GameData.Instance.isMusicEnabled());
			Assert.True(Find<Image>("SoundMuteImage").gameObject.activeSelf);
			Assert.False(Find<Image>("MusicMuteImage").gameObject.activeSelf);
			Assert.Equal(0.25f, Find<Slider>("MusicSlider").value);
			Assert.Equal(0.5f, Find<Slider>("SoundSlider").value);
		}, folder);
	}

	[Fact]
	public void TheLanguageListShowsEachLanguageAndTheCurrentOneCannotBeChosen()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Press("SettingsButton");
			Press("LanguageButton");
			DelayedButton[] languages = Find<LanguageSelectPopupHandler>("LanguageSelectPopup").Content.GetComponentsInChildren<DelayedButton>();
			Assert.Contains("FRANÇAIS", languages.Select(b => b.GetComponentInChildren<Text>().text));
			Assert.False(languages.Single(b => b.GetComponentInChildren<Text>().text == "ENGLISH").interactable);
		});
	}

	/// <summary>A new player who has played the first mission through its tutorial (and the menu tutorials before the one asked for), in the menu.</summary>
	static MenuStateManager AfterTheFirstMission(int menuTutorialsDone = 0)
	{
		Scenes.Start();
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && !TransitionManager.Instance.isTransitioning(), 900);
		GameData profile = GameData.Instance;
		profile.tutorialFirstGameplayCompleted = true;
		profile.tutorialAbilityUpgradeCompleted = menuTutorialsDone > 0;
		profile.tutorialGearUpgradeCompleted = menuTutorialsDone > 1;
		Scenes.Type("unLvl " + (menuTutorialsDone + 1));
		return InTheMenu();
	}

	static MenuStateManager InTheMenu()
	{
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "MainMenu" && !TransitionManager.Instance.isTransitioning(), 900);
		FrameLoop.Run(60);
		return Object.FindObjectOfType<MenuStateManager>();
	}

	/// <summary>The steps that the upgrade tutorials share once the card is chosen: the upgrade (the hint asks for it), the popup closed, the
	/// galaxy map, the planet's mission started from its details popup and won (the console's `unLvl 1`); back in the menu.</summary>
	static MenuStateManager UpgradeAndPlay(string hint, string planet)
	{
		Press("GearUpgradeButton");
		FrameLoop.Run(60);
		Assert.Equal(Localizer.text(hint), TutorialManager.Instance.TextHint.text);
		Press("SkillUpgradeButton");
		Press("SkillUpgradeCloseButton");
		Press("PlayButton");
		Press("PlanetSelectButton", planet);
		Press("MissionPlayButton");
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && !TransitionManager.Instance.isTransitioning(), 900);
		Scenes.Type("unLvl 1");
		return InTheMenu();
	}

	[Fact]
	public void TheAbilityUpgradeTutorialLeadsThroughAGrenadeUpgradeToTheSecondMissionAndIsNotShownAgain()
	{
		PlayTests.Fresh(() =>
		{
			MenuStateManager menu = AfterTheFirstMission();
			Assert.True(menu.TutorialAbilityUpgrade.gameObject.activeSelf);
			Press("GearButton");
			menu = UpgradeAndPlay("UPGRADE_HEALTH", "Planet 2");

			Assert.True(GameData.Instance.tutorialAbilityUpgradeCompleted);
			Assert.Equal(1, GameData.Instance.getSkillLevel("GRENADE"));
			Assert.False(menu.TutorialAbilityUpgrade.gameObject.activeSelf);
			Assert.True(menu.TutorialUpgradeGear.gameObject.activeSelf);
		});
	}

	[Fact]
	public void TheGearUpgradeTutorialLeadsThroughTheMedkitsUpgradeToTheThirdMissionAndIsNotShownAgain()
	{
		PlayTests.Fresh(() =>
		{
			MenuStateManager menu = AfterTheFirstMission(1);
			Assert.True(menu.TutorialUpgradeGear.gameObject.activeSelf);
			Press("GearButton");
			Object.FindObjectOfType<EquipmentPanelHandler>().GetSkillButton(GameData.Instance.getSkills().HealthPack).GetComponent<Button>().OnPointerClick(null);
			FrameLoop.Run(10);
			menu = UpgradeAndPlay("UPGRADE_HEALTHPACK", "Planet 3");

			Assert.True(GameData.Instance.tutorialGearUpgradeCompleted);
			Assert.Equal(1, GameData.Instance.getSkillLevel("HEALTH_PACK"));
			Assert.False(menu.TutorialUpgradeGear.gameObject.activeSelf);
			Assert.True(menu.TutorialDailyReward.gameObject.activeSelf);
		});
	}
}
