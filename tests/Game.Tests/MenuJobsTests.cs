using System;
using System.Collections.Generic;
using System.IO;
using Game.Tests;
using Play;
using SwrveUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

// The main menu's jobs: navigation and the popups at its start, the settings, localisation, the currency and notification widgets.
public class MenuJobsTests : IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>The loading scene's managers that the menu reaches, for a new player, or one past the tutorials.</summary>
	internal static GameData Loading(bool veteran = true, string swrveResources = null)
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		if (swrveResources != null)
		{
			File.WriteAllText(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile), swrveResources);
			Scenes.Add<SwrveComponent>();
		}
		GameData gameData = Scenes.Add<GameData>();
		Scenes.Add<InternetConnectionManager>();
		Scenes.Add<AudioManager>();
		Scenes.Add<SoundConfig>();
		Scenes.Add<RarityConfig>();
		Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE } });
		Scenes.Add<TransitionManager>();
		Scenes.Add<AndroidBackButtonManager>();
		FrameLoop.Step();
		if (veteran)
		{
			gameData.completeTutorial();
			gameData.tutorialAbilityUpgradeCompleted = gameData.tutorialGearUpgradeCompleted = gameData.tutorialDailyRewardsCompleted = true;
		}
		Scenes.Add<ShopManager>();
		FrameLoop.Step();
		return gameData;
	}

	/// <summary>The main menu scene as Play builds it, its panels listed in MenuPanelsManager and its buttons in the navigation bar.</summary>
	static MenuStateManager MainMenu()
	{
		var go = new GameObject("MenuStateManager");
		MenuPanelsManager panels = Scenes.Add<MenuPanelsManager>(go);
		Scenes.Add<CheckInternetConnection>(go);
		MenuStateManager menu = Scenes.Add<MenuStateManager>(go);
		Add<ShopOffersManager>("ShopOffersManager", "ShopOffersList", new[] { new ShopOffer { ProductSuffix = suffix.welcome_offer, Name = "WELCOME_OFFER" } });
		menu.FreeChestsHandler.FreeChests = new[] { new GameObject("FreeChest0").AddComponent<FreeChest>(), new GameObject("FreeChest1").AddComponent<FreeChest>() };
		foreach (FreeChest chest in menu.FreeChestsHandler.FreeChests) chest.transform.SetParent(menu.FreeChestsHandler.transform);
		menu.mainPanel = panels.InitialMenuPanel;
		menu.ShopPanelHandler.gameObject.AddComponent<MenuPanel>();
		menu.ShopPanelHandler.scrollHandler.gameObject.AddComponent<ScrollRect>().content = new GameObject("Tiles").AddComponent<RectTransform>();
		menu.ShopPanelHandler.scrollHandler.gameObject.SetActive(true);
		panels.MenuPanels = new List<MenuPanel> { menu.mainPanel, menu.ShopPanelHandler.GetComponent<MenuPanel>(), menu.liveEventsPanel };
		menu.navigationBar.NavigationButtons = new List<NavigationButton> { menu.playButton, menu.ShopButton, menu.liveEventsButton };
		menu.navigationBar.gameObject.SetActive(true);
		menu.RateUsPopup.SetActive(false);
		menu.UpdateGamePopup.SetActive(false);
		menu.ShopOfferPopup.MainObject.SetActive(false);
		FrameLoop.Step();
		return menu;
	}

	[Fact]
	public void NavigationSwitchesPanelsAndTheBackButtonGoesBackThenAsksToQuit()
	{
		Loading();
		MenuStateManager menu = MainMenu();
		MenuPanelsManager panels = menu.GetComponent<MenuPanelsManager>();
		Assert.True(menu.mainPanel.gameObject.activeSelf);

		panels.ChangeActivePanel(menu.liveEventsPanel);
		FrameLoop.Run(20);
		Assert.True(menu.liveEventsPanel.gameObject.activeSelf);
		Assert.False(menu.mainPanel.gameObject.activeSelf);
		menu.OpenShop(GameCurrency.GEMS);
		FrameLoop.Run(20);
		Assert.Same(menu.ShopPanelHandler.GetComponent<MenuPanel>(), panels.currentActivePanel);
		Assert.False(menu.liveEventsPanel.gameObject.activeSelf);

		Input.PressKey(KeyCode.Escape);
		FrameLoop.Step();
		Assert.Same(menu.mainPanel, panels.currentActivePanel);
		Assert.False(menu.PopupScreen.gameObject.activeSelf);
		Input.PressKey(KeyCode.Escape);
		FrameLoop.Step();
		Assert.True(menu.PopupScreen.gameObject.activeSelf);
	}

	[Theory]
	[InlineData("rate-us", "RateUsPopup")]
	[InlineData("level-up", "LevelUpPopup")]
	[InlineData("update", "UpdateGamePopup")]
	[InlineData("offer", "ShopOfferPopup")]
	[InlineData("new player", "")]
	[InlineData("veteran", "")]
	public void TheMenuShowsAtItsStartThePopupsThatTheProfileCallsForAndNoOthers(string profile, string popups)
	{
		GameData gameData = Loading(profile != "new player", profile == "update" ? "{ \"Lifecycle\": { \"CurrentGameVersionAndroid\": \"99.0.0\" } }" : null);
		if (profile == "rate-us" || profile == "new player") gameData.setLevelAsCompleted(4);
		if (profile == "offer") gameData.setLevelAsCompleted(3);
		if (profile == "level-up") { gameData.setPlayerLevelRewardGiven(1); gameData.addXp(gameData.GetExperienceToLevel(2)); }
		MenuStateManager menu = MainMenu();
		FrameLoop.Run(5);

		var shown = new List<string>();
		if (menu.RateUsPopup.activeSelf) shown.Add("RateUsPopup");
		if (menu.LevelUpPopup.gameObject.activeSelf) shown.Add("LevelUpPopup");
		if (menu.UpdateGamePopup.activeSelf) shown.Add("UpdateGamePopup");
		if (menu.ShopOfferPopup.MainObject.activeSelf) shown.Add("ShopOfferPopup");
		if (menu.PopupScreen.gameObject.activeSelf) shown.Add("PopupScreen");
		Assert.Equal(popups, string.Join(",", shown));
	}

	/// <summary>The profile as the next start loads it.</summary>
	static GameData Reloaded(GameData gameData)
	{
		UnityEngine.Object.Destroy(gameData.gameObject);
		FrameLoop.Step();
		GameData loaded = Scenes.Add<GameData>();
		FrameLoop.Step();
		return loaded;
	}

	[Fact]
	public void SoundAndMusicTogglesAreSavedAndReachThePlayingSoundsAndTheMixer()
	{
		GameData gameData = Loading();
		var settings = Scenes.Add<SettingsScreenHandler>();
		var pause = Scenes.Add<PauseScreenHandler>();
		FrameLoop.Step();
		settings.openSettings();
		AudioManager.Instance.playSound(SoundIds.SOUND_VICTORY_PANEL);

		settings.toggleSounds();
		pause.toggleMusic();
		Assert.True(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_VICTORY_PANEL).sources[0].mute);
		Assert.True(settings.soundDisabledImage.gameObject.activeSelf && pause.musicDisabledImage.gameObject.activeSelf);
		AudioManager.Instance.AudioMixerRef.GetFloat("MuteSfx", out float sfx);
		AudioManager.Instance.AudioMixerRef.GetFloat("MuteMsx", out float music);
		Assert.Equal(-80f, sfx);
		Assert.Equal(-80f, music);
		gameData = Reloaded(gameData);
		Assert.False(gameData.isSoundEnabled() || gameData.isMusicEnabled());
	}

	[Fact]
	public void TheBloodSettingIsSavedAndChoosingALanguageReloadsTheMenu()
	{
		GameData gameData = Loading();
		var panel = Scenes.Add<PlayerPanelHandler>();
		panel.userDeviceSwrveIdTextRef = null;
		panel.BloodSlider.onValueChanged.AddPersistentListener(panel, "BloodSettingValueChanged");
		var language = new GameObject("LanguageButton", typeof(RectTransform), typeof(CanvasGroup), typeof(DelayedButton), typeof(Text));
		Set(language.AddComponent<DisableableButton>(), "Images", new Image[0]);
		panel.LanguageSelectPopupHandlerRef.LanguageButtonPrefab = language;
		panel.LanguageSelectPopupHandlerRef.gameObject.SetActive(true); // its buttons' texts are looked up among active objects
		FrameLoop.Step();
		panel.BloodSlider.value = 1f;
		Assert.True(Reloaded(gameData).GetPlayerBloodVisible());

		panel.ShowLanguagesPopup();
		var buttons = panel.LanguageSelectPopupHandlerRef.Content.GetComponentsInChildren<DelayedButton>();
		Assert.False(Array.Find(buttons, b => b.GetComponent<Text>().text == "ENGLISH").interactable);
		Array.Find(buttons, b => b.GetComponent<Text>().text == "FRANÇAIS").onClick.Invoke();
		FrameLoop.Run(200);
		Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal("en", GameData.Instance.GetPlayerLanguage());
	}
}
