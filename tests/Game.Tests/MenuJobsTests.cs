/*
 * Tests the main menu's managers and widgets one at a time, on profiles built in code. Loading
 * wipes the preferences and adds the loading scene's managers, and Managers adds the rest, so the
 * menu finds GameData.Instance and the other singletons when it starts. MainMenu then wires the
 * menu's panels, navigation bar, free chests and popups by hand before its first frame. Each test
 * calls Loading, or SwimLoading for the SWIM cases, before MainMenu or before adding the one
 * handler it checks. Time moves only through FrameLoop.Step and FrameLoop.Run, which is why the
 * tests run frames between acting and asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.Tests;
using Play;
using Swim.Social;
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
		// Deleting the resources file as well as the preferences means a test that wrote Swrve
		// resources leaves none for the next one.
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>The loading scene's managers that the menu reaches, for a new player, or one past the tutorials.</summary>
	internal static GameData Loading(bool veteran = true, string swrveResources = null)
	{
		// The reset and wipe come first, so these managers start on an empty profile even if an
		// earlier test left state behind.
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		// Only the "update" popup case passes resources; the file has to exist before
		// SwrveComponent is added.
		if (swrveResources != null)
		{
			File.WriteAllText(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile), swrveResources);
			Scenes.Add<SwrveComponent>();
		}
		Scenes.Add<GameData>();
		Scenes.Add<InternetConnectionManager>();
		Scenes.Add<TransitionManager>();
		return Managers(veteran);
	}

	/// <summary>The loading scene's managers besides GameData and the connection's.</summary>
	static GameData Managers(bool veteran = true)
	{
		Scenes.Add<AudioManager>();
		Scenes.Add<SoundConfig>();
		Scenes.Add<RarityConfig>();
		// The weapon config is given a single spec, the assault rifle.
		Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE } });
		Scenes.Add<AndroidBackButtonManager>();
		// This frame lets the added managers start before GameData.Instance is read on the next
		// line.
		FrameLoop.Step();
		GameData gameData = GameData.Instance;
		if (veteran)
		{
			// A veteran has every tutorial done, including the three upgrade and daily reward
			// tutorials, so no tutorial gets in the way of the menu under test.
			gameData.completeTutorial();
			gameData.tutorialAbilityUpgradeCompleted = gameData.tutorialGearUpgradeCompleted = gameData.tutorialDailyRewardsCompleted = true;
		}
		// ShopManager is added only after the tutorial flags are set, and a second frame lets it
		// start.
		Scenes.Add<ShopManager>();
		FrameLoop.Step();
		return gameData;
	}

	/// <summary>
	/// Resources for StartSwim that switch profile sync on.
	/// </summary>
	const string Swim = "{ \"SWIM\": { \"ProfileSyncEnabled\": \"true\", \"ServerAddress\": \"localhost\", \"ServerPort\": \"7000\" } }";

	/// <summary>The loading scene with SWIM checked in at the server stand-in, or banned there, and the managers that the menu reaches.</summary>
	static void SwimLoading(bool banned)
	{
		SwimJobsTests.StartSwim(Swim);
		SwimJobsTests.Until(() => SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn);
		if (banned)
		{
			// The second start keeps the server's state, so the ban just recorded is still there
			// when the connection service checks in again.
			SwimServer.Ban(SocialSDK.Instance.AccountID, "cheating", "speed hack", "");
			SwimJobsTests.StartSwim(Swim, resetServer: false);
			// Waiting on SwimPlayerIsBanned means the menu that follows starts with the ban
			// already known.
			SwimJobsTests.Until(() => SWIMManager.Instance.ConnectionService != null && SWIMManager.Instance.ConnectionService.SwimPlayerIsBanned);
		}
		Managers();
	}

	/// <summary>The main menu scene as Play builds it, its panels listed in MenuPanelsManager and its buttons in the navigation bar.</summary>
	internal static MenuStateManager MainMenu()
	{
		var go = new GameObject("MenuStateManager");
		MenuPanelsManager panels = Scenes.Add<MenuPanelsManager>(go);
		Scenes.Add<CheckInternetConnection>(go);
		MenuStateManager menu = Scenes.Add<MenuStateManager>(go);
		Add<ShopOffersManager>("ShopOffersManager", "ShopOffersList", new[] { new ShopOffer { ProductSuffix = suffix.welcome_offer, Name = "WELCOME_OFFER" } });
		// The free chest handler gets two chests, matching the profile's two free chest slots,
		// parented under it below.
		menu.FreeChestsHandler.FreeChests = new[] { new GameObject("FreeChest0").AddComponent<FreeChest>(), new GameObject("FreeChest1").AddComponent<FreeChest>() };
		foreach (FreeChest chest in menu.FreeChestsHandler.FreeChests) chest.transform.SetParent(menu.FreeChestsHandler.transform);
		menu.mainPanel = panels.InitialMenuPanel;
		// The shop needs a MenuPanel and a scroll rect with content so that ChangeActivePanel and
		// the shop's tiles have something to act on.
		menu.ShopPanelHandler.gameObject.AddComponent<MenuPanel>();
		menu.ShopPanelHandler.scrollHandler.gameObject.AddComponent<ScrollRect>().content = new GameObject("Tiles").AddComponent<RectTransform>();
		menu.ShopPanelHandler.scrollHandler.gameObject.SetActive(true);
		// The panels list and the navigation buttons are in the same order (main, shop, live
		// events), pairing each button with its panel.
		panels.MenuPanels = new List<MenuPanel> { menu.mainPanel, menu.ShopPanelHandler.GetComponent<MenuPanel>(), menu.liveEventsPanel };
		menu.navigationBar.NavigationButtons = new List<NavigationButton> { menu.playButton, menu.ShopButton, menu.liveEventsButton };
		foreach (NavigationButton button in menu.navigationBar.NavigationButtons) button.gameObject.SetActive(true);
		menu.navigationBar.gameObject.SetActive(true);
		// The popups are hidden before the first frame, so any popup active afterwards was opened
		// by the menu itself; the popup test depends on this.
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

		// Panels change over several frames, hence the runs of 20 and 30 frames before checking.
		panels.ChangeActivePanel(menu.liveEventsPanel);
		FrameLoop.Run(20);
		Assert.True(menu.liveEventsPanel.gameObject.activeSelf);
		Assert.False(menu.mainPanel.gameObject.activeSelf);
		menu.OpenShop(GameCurrency.GEMS);
		FrameLoop.Run(30);
		Assert.Same(menu.ShopPanelHandler.GetComponent<MenuPanel>(), panels.currentActivePanel);
		// The tab being shown has its coloured icon enabled; here that is the shop's and not the
		// play button's.
		Assert.True(menu.ShopButton.ColoredIconImage.enabled && !menu.playButton.ColoredIconImage.enabled);
		Assert.False(menu.liveEventsPanel.gameObject.activeSelf);

		// The first Escape goes back from the shop to the main panel; a second Escape on the main
		// panel opens the quit popup.
		Input.PressKey(KeyCode.Escape);
		FrameLoop.Step();
		Assert.Same(menu.mainPanel, panels.currentActivePanel);
		Assert.False(menu.PopupScreen.gameObject.activeSelf);
		Input.PressKey(KeyCode.Escape);
		FrameLoop.Step();
		Assert.True(menu.PopupScreen.gameObject.activeSelf);
		Assert.Equal("QUIT", menu.PopupScreen.TitleText.text);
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
		// Every profile except "new player" is a veteran. Only "update" gets resources, whose
		// Android game version is set to 99.0.0.
		GameData gameData = Loading(profile != "new player", profile == "update" ? "{ \"Lifecycle\": { \"CurrentGameVersionAndroid\": \"99.0.0\" } }" : null);
		// Both "rate-us" and "new player" complete level 4, yet only the veteran gets the rate-us
		// popup and the new player gets none.
		if (profile == "rate-us" || profile == "new player") gameData.setLevelAsCompleted(4);
		if (profile == "offer") gameData.setLevelAsCompleted(3);
		// The level 1 reward is marked as given and then exactly enough XP to reach level 2 is
		// added, so the level-up popup is the only one due.
		if (profile == "level-up") { gameData.setPlayerLevelRewardGiven(1); gameData.addXp(gameData.GetExperienceToLevel(2)); }
		MenuStateManager menu = MainMenu();
		FrameLoop.Run(5);

		// Names of the active popups are joined with commas and compared with the expected string,
		// so an extra popup fails the case just as a missing one does.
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
		// Unity destroys an object only at the end of the frame, so a Step is needed before a new
		// GameData can load the saved profile in its place.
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
		// A sound is playing before the toggle so the test can check that a sound already playing
		// is muted, not just sounds started later.
		AudioManager.Instance.playSound(SoundIds.SOUND_VICTORY_PANEL);

		settings.toggleSounds();
		// Music is toggled from the pause screen and sound from the settings screen; both must
		// reach the same profile and mixer.
		pause.toggleMusic();
		Assert.True(ListConfig<SoundSpecs, SoundIds>.getSpecs(SoundIds.SOUND_VICTORY_PANEL).sources[0].mute);
		Assert.True(settings.soundDisabledImage.gameObject.activeSelf && pause.musicDisabledImage.gameObject.activeSelf);
		AudioManager.Instance.AudioMixerRef.GetFloat("MuteSfx", out float sfx);
		AudioManager.Instance.AudioMixerRef.GetFloat("MuteMsx", out float music);
		// The mixer's mute parameters for sound effects and music both read -80 once muted.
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
		// The panel's id text reference is cleared here; the id text is checked in
		// ThePlayerPanelShowsThePlayersIds.
		panel.userDeviceSwrveIdTextRef = null;
		// The slider gets a persistent listener for BloodSettingValueChanged, so setting its value
		// below saves the blood setting.
		panel.BloodSlider.onValueChanged.AddPersistentListener(panel, "BloodSettingValueChanged");
		var language = new GameObject("LanguageButton", typeof(RectTransform), typeof(CanvasGroup), typeof(DelayedButton), typeof(Text));
		Set(language.AddComponent<DisableableButton>(), "Images", new Image[0]);
		panel.LanguageSelectPopupHandlerRef.LanguageButtonPrefab = language;
		panel.LanguageSelectPopupHandlerRef.gameObject.SetActive(true); // its buttons' texts are looked up among active objects
		FrameLoop.Step();
		// Moving the slider to 1 turns blood on, and a reloaded profile has to agree.
		panel.BloodSlider.value = 1f;
		Assert.True(Reloaded(gameData).GetPlayerBloodVisible());

		panel.ShowLanguagesPopup();
		var buttons = panel.LanguageSelectPopupHandlerRef.Content.GetComponentsInChildren<DelayedButton>();
		// ENGLISH is the current language, so its button cannot be pressed.
		Assert.False(Array.Find(buttons, b => b.GetComponent<Text>().text == "ENGLISH").interactable);
		Array.Find(buttons, b => b.GetComponent<Text>().text == "FRANÇAIS").onClick.Invoke();
		// Picking a language reloads the scene; 200 frames give MainMenu time to become active
		// again. The test then expects the profile's language to read "en".
		FrameLoop.Run(200);
		Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal("en", GameData.Instance.GetPlayerLanguage());
	}

	/// <summary>A label with the text that the scene gives it and the localising component that the scene adds to it.</summary>
	static Text Label<T>(string text) where T : Component
	{
		// The object is named after its text, and the localising component is added after the text
		// is set so it finds the key when it starts.
		Text label = new GameObject(text).AddComponent<Text>();
		label.text = text;
		label.gameObject.AddComponent<T>();
		return label;
	}

	[Fact]
	public void LabelsShowTheirTextFromTheLanguageFileWithTheirPlaceholdersReplacedAndAMissingKeyShowsNotFound()
	{
		Loading();
		// LocalizeThis uses the whole text as its key, while LocalizeMultiple replaces each {KEY}
		// in turn: "{BUY_BUTTON} / {SHOP_CLAIM}" becomes "BUY / CLAIM".
		Text title = Label<LocalizeThis>("SYS_QUIT_TITLE"), line = Label<LocalizeMultiple>("{BUY_BUTTON} / {SHOP_CLAIM}");
		Text missing = Label<LocalizeThis>("NO_SUCH_TEXT"), missingInLine = Label<LocalizeMultiple>("{BUY_BUTTON} {NO_SUCH_TEXT}");
		FrameLoop.Step();
		Assert.Equal("QUIT", title.text);
		Assert.Equal("SYS_QUIT_TITLE", title.GetComponent<LocalizeThis>().StringId);
		Assert.Equal("BUY / CLAIM", line.text);
		// A missing key becomes "#NOTFOUND#" followed by the key, both for a whole label and for
		// one placeholder among others.
		Assert.Equal("#NOTFOUND#NO_SUCH_TEXT", missing.text);
		Assert.Equal("BUY #NOTFOUND#NO_SUCH_TEXT", missingInLine.text);
	}

	[Fact]
	public void CurrencyCountersFollowTheProfilesGemsAndCoins()
	{
		GameData gameData = Loading();
		var gems = Scenes.Add<CurrencyDisplayHandler>();
		// One CurrencyDisplayHandler shows gems here; without isGems it would follow the coins.
		gems.isGems = true;
		var coins = Scenes.Add<CurrencyUpdater>();
		var inGame = Scenes.Add<GemsGameplayHandler>();
		FrameLoop.Step();
		int before = gameData.getGems();
		Assert.Equal(before.ToString(), gems.CurrencyText.text);

		gameData.addGems(50, "Test");
		gameData.addCoins(70, "Test");
		FrameLoop.Step();
		// The coins counter and the in-game gems counter show the new totals after a single frame.
		Assert.Equal(gameData.getCoins().ToString(), coins.coinsText.text);
		Assert.Equal((before + 50).ToString(), inGame.countText.text);
		// The menu's gems counter has not moved after one frame; it reaches before + 50 only after
		// the run of 170 frames, so it counts up over time.
		Assert.Equal(before.ToString(), gems.CurrencyText.text);
		FrameLoop.Run(170);
		Assert.Equal((before + 50).ToString(), gems.CurrencyText.text);
	}

	[Fact]
	public void TooFewGemsTwiceInAMomentOffersTheShopThatTheBackButtonClosesAndYesOpens()
	{
		GameData gameData = Loading();
		MenuStateManager menu = MainMenu();
		NotEnoughCurrencyPopup popup = menu.NotEnoughCurrencyPopUp;
		popup.stateManager = menu;
		// A one-second deactivation time is set for the popup here.
		popup.timeToDeactivate = 1f;

		// The second call, 70 frames after the first, shows nothing and the third shows the popup:
		// only two calls close together bring up the shop offer.
		gameData.notEnoughGemsForPurchase(30);
		FrameLoop.Run(70);
		gameData.notEnoughGemsForPurchase(30);
		Assert.False(popup.gameObject.activeSelf);
		gameData.notEnoughGemsForPurchase(30);
		Assert.True(popup.gameObject.activeSelf);
		// With 30 gems missing the text reads "You need 30 more gems".
		Assert.Equal("You need 30 more gems", popup.moneyLack.text);
		Assert.Equal("NOT ENOUGH GEMS", popup.TitleText.text);
		Input.PressKey(KeyCode.Escape);
		FrameLoop.Run(20);
		Assert.False(popup.gameObject.activeSelf);
		// Closing with the back key leaves the main panel active, with no move to the shop.
		Assert.Same(menu.mainPanel, menu.GetComponent<MenuPanelsManager>().currentActivePanel);

		gameData.notEnoughGemsForPurchase(30);
		gameData.notEnoughGemsForPurchase(30);
		// Pressing yes closes the popup and makes the shop the active panel.
		popup.OkButton.onClick.Invoke();
		FrameLoop.Run(20);
		Assert.False(popup.gameObject.activeSelf);
		Assert.Same(menu.ShopPanelHandler.GetComponent<MenuPanel>(), menu.GetComponent<MenuPanelsManager>().currentActivePanel);
	}

	[Fact]
	public void BadgesShowWhileTheirConditionHolds()
	{
		GameData gameData = Loading();
		long now = Utils.getSystemTimestamp();
		// The chest list is cleared first so the profile holds exactly these two chests, due in 60
		// and 3600 seconds.
		gameData.GetFreeChests().Clear();
		gameData.GetFreeChests().AddRange(new[] { new FreeChestData(now + 60), new FreeChestData(now + 3600) });
		var chest0 = Scenes.Add<FreeChestNotificationHandler>();
		var chest1 = Scenes.Add<FreeChestNotificationHandler>();
		chest1.FreeChestDataIndex = 1;
		var hint = Scenes.Add<FreeChestHintHandler>();
		Set(hint, "FreeChestHandler1", chest0, "FreeChestHandler2", chest1);
		// An offer timestamp of now makes the offer's badge show at the first frame, before the
		// player has seen it.
		gameData.SpecialOfferTimestamp = now;
		var offer = Scenes.Add<SpecialOfferNotificationHandler>();
		FrameLoop.Step();
		Assert.False(chest0.NotificationImage.activeSelf || chest1.NotificationImage.activeSelf || hint.NotificationHint.activeSelf);
		Assert.True(offer.NotificationImage.activeSelf);

		// Moving chest 0's open time one second into the past makes it ready; chest 1 stays an
		// hour away.
		gameData.GetFreeChests()[0].openTimestamp = now - 1;
		FrameLoop.Run(200);
		Assert.True(chest0.NotificationImage.activeSelf && hint.NotificationHint.activeSelf);
		Assert.False(chest1.NotificationImage.activeSelf);
		// After 200 frames the offer badge is gone, and the reloaded profile keeps now as the time
		// the offer notification was seen.
		Assert.False(offer.NotificationImage.activeSelf);
		Assert.Equal(now, Reloaded(gameData).SpecialOfferNotificationTimestamp);
	}

	[Fact]
	public void ThePlayerPanelShowsThePlayersIds()
	{
		SwimLoading(false);
		var panel = Scenes.Add<PlayerPanelHandler>();
		FrameLoop.Step();
		// The id line joins the SWIM account id, the SWIM device id and the Swrve app id with
		// slashes after "UID: ".
		Assert.Equal(string.Format("UID: {0}/{1}/{2}", SocialSDK.Instance.AccountID, SocialSDK.Instance.DeviceID, SwrveComponent.Instance.SDK.AppId), panel.userDeviceSwrveIdTextRef.text);
	}

	[Fact]
	public void ABannedPlayerGetsTheBanPopupInTheMenu()
	{
		SwimLoading(true);
		// The player was banned before the menu started, so its first frame brings up the ban
		// popup.
		MenuStateManager menu = MainMenu();
		FrameLoop.Step();
		Assert.True(menu.PopupScreen.gameObject.activeSelf);
		Assert.Equal("Your account has been suspended\n(error: 2.403.90)", menu.PopupScreen.PopupText.text);
	}
}
