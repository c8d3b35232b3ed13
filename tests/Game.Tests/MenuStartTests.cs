/*
 * Drives the whole game from its start through the menu's own scene objects, pressing buttons by
 * name and typing console commands, each test inside PlayTests.Fresh. The helpers wait until a
 * scene is active and no transition is running, then run a fixed number of frames before handing
 * back the MenuStateManager. Find also reaches inactive objects, so a test can check a popup or
 * mute image that is hidden. One test passes the same folder to two Fresh runs, so the second
 * start loads the profile that the first one saved. The other tests check the settings, the menu
 * tutorials, ads, sign-in, badges and popups by what they show and save.
 */
using System.Linq;
using Game.Tests;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.PlayTests;

// The menu's screens from the start: the settings panel (sound, music, language, sign-in, support and terms), the menu tutorials, ads.
public class MenuStartTests
{
	static T Find<T>(string name) where T : Component
	{
		// FindObjectsOfTypeAll also returns inactive objects and assets; the valid scene check
		// keeps only objects in a loaded scene, and First throws when no object has that name.
		return Resources.FindObjectsOfTypeAll<T>().First(c => c.name == name && c.gameObject.scene.IsValid());
	}

	/// <summary>The game started again on the saved profile, in the menu.</summary>
	static MenuStateManager Started()
	{
		Scenes.Start();
		// The wait ends at 900 if the menu never appears; the 60 frames after it let the menu
		// finish starting.
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "MainMenu" && Object.FindObjectOfType<MenuStateManager>() != null, 900);
		FrameLoop.Run(60);
		return Object.FindObjectOfType<MenuStateManager>();
	}

	[Fact]
	public void SoundAndMusicSwitchedOffAndBackAndTheSlidersMovedAreFoundOnTheNextStart()
	{
		// Both runs share this folder, so the second start loads what the first one saved.
		string folder = PlayTests.Folder();
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Press("SettingsButton");
			Press("SoundButton");
			Press("MusicButton");
			Assert.True(Find<Image>("SoundMuteImage").gameObject.activeSelf && Find<Image>("MusicMuteImage").gameObject.activeSelf);
			// Music is switched back on while sound stays off, so the next start has to restore
			// the two separately.
			Press("MusicButton");
			Find<Slider>("MusicSlider").value = 0.25f;
			Find<Slider>("SoundSlider").value = 0.5f;
			AudioManager.Instance.AudioMixerRef.GetFloat("MsxVolume", out float music);
			// The mixer's music volume is the slider's 0.25 converted by FloatToDb with 30 as its
			// second argument.
			Assert.Equal(AudioManager.Instance.FloatToDb(0.25f, 30f), music);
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
			// Both slider positions, 0.25 and 0.5, have to be found on the next start as well.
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
			// Single also checks that ENGLISH appears exactly once; as the current language it
			// cannot be chosen.
			Assert.False(languages.Single(b => b.GetComponentInChildren<Text>().text == "ENGLISH").interactable);
		});
	}

	/// <summary>A new player who has played the first mission through its tutorial (and, if asked, the two upgrade tutorials and their missions), in the menu.</summary>
	static MenuStateManager AfterTheFirstMission(bool upgradeTutorialsDone = false)
	{
		Scenes.Start();
		// A new player starts in the Game scene, on the first mission.
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && !TransitionManager.Instance.isTransitioning(), 900);
		GameData profile = GameData.Instance;
		profile.tutorialFirstGameplayCompleted = true;
		// The first gameplay tutorial is marked done, and the upgrade tutorials only when asked.
		// The mission then won is mission 3 if they are done, otherwise mission 1.
		profile.tutorialAbilityUpgradeCompleted = profile.tutorialGearUpgradeCompleted = upgradeTutorialsDone;
		Scenes.Type(upgradeTutorialsDone ? "unLvl 3" : "unLvl 1");
		return InTheMenu();
	}

	/// <summary>The hint that the tutorial writes, once written out.</summary>
	static string Hint()
	{
		// The hint is read after 60 frames, once it has been written out.
		FrameLoop.Run(60);
		return TutorialManager.Instance.TextHint.text;
	}

	static MenuStateManager InTheMenu()
	{
		// Waiting for the transition to finish as well as for the scene name means the menu's
		// objects are in place before the 60 frames run.
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "MainMenu" && !TransitionManager.Instance.isTransitioning(), 900);
		FrameLoop.Run(60);
		return Object.FindObjectOfType<MenuStateManager>();
	}

	/// <summary>The steps that the upgrade tutorials share once the card is chosen: the upgrade (the hint asks for it), the popup closed, the
	/// galaxy map, the planet's mission started from its details popup and won (the console's `unLvl 1`); back in the menu.</summary>
	static MenuStateManager UpgradeAndPlay(string hint, string planet)
	{
		Press("GearUpgradeButton");
		Assert.Equal(Localizer.text(hint), Hint());
		Press("SkillUpgradeButton");
		Press("SkillUpgradeCloseButton");
		Press("PlayButton");
		Press("PlanetSelectButton", planet);
		Press("MissionPlayButton");
		// Once the mission has started, winning it is typed at the console.
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && !TransitionManager.Instance.isTransitioning(), 900);
		Scenes.Type("unLvl 1");
		return InTheMenu();
	}

	[Fact]
	public void TheUpgradeTutorialsLeadThroughTheGrenadesAndThenTheMedkitsUpgradeToTheNextMissionsAndAreNotShownAgain()
	{
		PlayTests.Fresh(() =>
		{
			MenuStateManager menu = AfterTheFirstMission();
			// After the first mission only the ability upgrade tutorial is shown, and finishing it
			// raises the grenade skill to level 1.
			Assert.True(menu.TutorialAbilityUpgrade.gameObject.activeSelf);
			Press("GearButton");
			menu = UpgradeAndPlay("UPGRADE_HEALTH", "Planet 2");
			Assert.True(GameData.Instance.tutorialAbilityUpgradeCompleted);
			Assert.Equal(1, GameData.Instance.getSkillLevel("GRENADE"));
			Assert.False(menu.TutorialAbilityUpgrade.gameObject.activeSelf);

			Assert.True(menu.TutorialUpgradeGear.gameObject.activeSelf);
			Press("GearButton");
			// The medkit's skill card is clicked directly, since this tutorial asks for the
			// medkit's upgrade.
			Object.FindObjectOfType<EquipmentPanelHandler>().GetSkillButton(GameData.Instance.getSkills().HealthPack).GetComponent<Button>().OnPointerClick(null);
			FrameLoop.Run(10);
			menu = UpgradeAndPlay("UPGRADE_HEALTHPACK", "Planet 3");
			Assert.True(GameData.Instance.tutorialGearUpgradeCompleted);
			Assert.Equal(1, GameData.Instance.getSkillLevel("HEALTH_PACK"));
			Assert.False(menu.TutorialUpgradeGear.gameObject.activeSelf);
			// With both upgrade tutorials done the daily reward tutorial is next.
			Assert.True(menu.TutorialDailyReward.gameObject.activeSelf);
		});
	}

	[Fact]
	public void TheDailyRewardTutorialLeadsThroughTheFreeChestToThePlayButtonAndIsNotShownAgain()
	{
		PlayTests.Fresh(() =>
		{
			// The flags set by passing true skip both upgrade tutorials, so the menu opens on the
			// daily reward tutorial.
			MenuStateManager menu = AfterTheFirstMission(true);
			Assert.True(menu.TutorialDailyReward.gameObject.activeSelf);
			Assert.Equal(Localizer.text("CLAIM_YOUR_REWARD"), Hint());
			Press("ShopButton");
			Press("FreeChest0");
			Press("TapToOpen");
			// The chest's opening takes 300 frames before its continue button can be pressed.
			FrameLoop.Run(300);
			Press("ChestContinueButton");
			Press("OkButton", "TutorialPopup");
			Press("PlayButton");
			// Pressing the play button after the tutorial popup completes the whole tutorial and
			// hides the tutorial's background fade.
			Assert.True(GameData.Instance.isTutorialCompleted());
			Assert.False(TutorialManager.Instance.BackgroundFade.gameObject.activeSelf);
		});
	}

	[Fact]
	public void TheTrophyRoomTutorialLeadsThroughTheFirstClaimAndIsNotShownAgain()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			// The console command resets the trophy room tutorial so that it shows again on this
			// profile.
			Scenes.Type("resettroptut");
			FrameLoop.Run(2);
			TrophiesManager.SetTrophyProgressToCompleted(GameData.Instance.getTrophies().FinishTutorial); // as the daily reward tutorial ends
			Press("TrophyRoomButton");
			Assert.Equal(Localizer.text("TROPHY_TUTORIAL_1"), Hint());
			// Tapping the fade moves the tutorial on to its second hint, which points to the
			// claim.
			Press("TutorialFade");
			Assert.Equal(Localizer.text("TROPHY_TUTORIAL_2"), Hint());
			Press("ClaimButton");
			// Each card screen takes 300 frames before its close button or the tutorial's fade can
			// be pressed.
			FrameLoop.Run(300);
			Press("TrophyCardsCloseButton");
			FrameLoop.Run(300);
			Press("TrophyTutorialFade");
			Assert.True(GameData.Instance.tutorialTrophyRoomCompleted);
		});
	}

	[Fact]
	public void ARewardedVideoIsRefusedWhileNoAdFillsAndRewardsOnceOneDoes()
	{
		PlayTests.Fresh(() =>
		{
			Press(PlayTests.Menu().ShopButton.name);
			// Once today's free coins are claimed, the tile asks for a rewarded video.
			Press("FreeCoinsTile"); // today's free coins, claimed
			int coins = GameData.Instance.getCoins();
			FrameLoop.Run(60);
			Press("FreeCoinsTile");
			// While no ad fills, pressing the tile gives no coins.
			Assert.Equal(coins, GameData.Instance.getCoins());

			GoogleMobileAds.Api.MobileAds.Fill = true;
			// The ad manager needs time to load a video after fills are switched on, hence the
			// wait for HasRewardedVideo.
			PlayTests.Until(() => AdvertisementManager.Instance.HasRewardedVideo(), 900);
			FrameLoop.Run(60);
			Press("FreeCoinsTile");
			PlayTests.Until(() => GameData.Instance.getCoins() > coins);
			// Once the reward is paid, the ad's fade is hidden again.
			Assert.False(AdFadeManager.Instance.Fade.activeSelf);
		});
	}

	[Fact]
	public void AnInterstitialIsShownInTheMenuAfterAMissionWhenOneFills()
	{
		PlayTests.Fresh(() =>
		{
			// Fills are switched on before the menu, so an interstitial is ready when the mission
			// ends.
			GoogleMobileAds.Api.MobileAds.Fill = true;
			PlayTests.Menu();
			Press("PlanetSelectButton", "Planet 1");
			Press("MissionPlayButton");
			PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && !TransitionManager.Instance.isTransitioning(), 900);
			// No interstitial is shown on the way into the mission; one is shown on returning to
			// the menu.
			Assert.Equal(0, AdvertisementManager.NumberOfInterstitialsShownThisSession);
			Scenes.Type("unLvl 1");
			InTheMenu();
			Assert.Equal(1, AdvertisementManager.NumberOfInterstitialsShownThisSession);
		});
	}

	[Fact]
	public void TheFacebookButtonEndsInThePoliteFailureAndThePlayerStaysSignedOut()
	{
		PlayTests.Fresh(() =>
		{
			MenuStateManager menu = PlayTests.Menu();
			Press("SettingsButton");
			// No login was approved, so the press fails: the player stays logged out and the
			// button still offers to log in.
			Press("LoginToFacebookButton");
			Assert.False(FBManager.IsLoggedIn);
			Assert.Equal(Localizer.text("LOGIN_TO_FACEBOOK"), Find<Text>("LoginToFacebookButtonText").text);
			Assert.Null(GameObject.Find("GooglePlayButton")); // the game hides its Google Play button when it starts
		});
	}

	[Fact]
	public void SupportAndTermsOpenTheirPagesAndOfflineTheTermsShowTheNoConnectionPopup()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Press("SettingsButton");
			Press("SupportButton");
			// The support page's address carries an app id query; the terms page's address is
			// fixed.
			Assert.StartsWith("http://localhost:7000/support?appid=", Application.lastOpenedURL);
			Press("TermsButton");
			Assert.Equal("http://support.fennoren.com/policies", Application.lastOpenedURL);

			// With the connection gone, the terms button shows the no connection popup instead of
			// opening a page.
			Application.internetReachability = NetworkReachability.NotReachable;
			FrameLoop.Run(360); // the connection is checked every five seconds
			Press("TermsButton");
			PopupHandler popup = Find<PopupHandler>("NoConnectionPopup");
			Assert.True(popup.gameObject.activeSelf);
			// The popup's title is the localised title in upper case.
			Assert.Equal(Localizer.text("SYS_NO_CONNECTION_TITLE").ToUpper(), popup.TitleText.text);
		});
	}

	[Fact]
	public void TheTopBarShowsTheCoinsAndGemsFollowsEachChangeAndShakesAtTheFirstLack()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Text coins = Find<CurrencyDisplayHandler>("CoinsDisplay").CurrencyText, gems = Find<CurrencyDisplayHandler>("GemsDisplay").CurrencyText;
			// A fresh profile shows its coins and 0 gems.
			Assert.Equal((GameData.Instance.getCoins().ToString(), "0"), (coins.text, gems.text));
			Scenes.Type("addCoins 500");
			Scenes.Type("addGems 30");
			// The counters count up over time, so 200 frames pass before they match the profile.
			FrameLoop.Run(200);
			Assert.Equal((GameData.Instance.getCoins().ToString(), "30"), (coins.text, gems.text));
			Press("ShopButton");
			Press("CoinsForGemsTile");
			// The 30 gems are not enough for the tile, so the gems counter turns red and its
			// parent is scaled away from one, a shake.
			Assert.Equal(Color.red, gems.color);
			Assert.NotEqual(Vector3.one, gems.transform.parent.localScale);
		});
	}

	[Fact]
	public void TheNameButtonOpensThePopupThatRefusesTwoLettersAndSavesANameOfThreeToTwelveSentToSwim()
	{
		PlayTests.Fresh(() =>
		{
			MenuStateManager menu = PlayTests.Menu();
			string name = GameData.Instance.getPlayerName();
			Press("SettingsButton");
			Press("ChangeNameButton");
			InputField field = menu.PopupScreen.mainInputField;
			Assert.True(menu.PopupScreen.IsOpened());
			Assert.Equal(name, field.text);
			// A two-letter name is refused on end of edit, and the field returns to the old name.
			field.text = "ab";
			field.onEndEdit.Invoke(field.text);
			Assert.Equal(name, field.text);
			// The 20-character name is cut to its first 12: "Pioneer Jo the Great" is saved as
			// "Pioneer Jo t".
			field.text = "Pioneer Jo the Great";
			field.onEndEdit.Invoke(field.text);
			Press("OkButton", "PopupScreen");
			Assert.False(menu.PopupScreen.IsOpened());
			Assert.Equal("Pioneer Jo t", GameData.Instance.getPlayerName());
			// The saved name also has to reach SWIM as the user name.
			PlayTests.Until(() => Swim.Social.SocialSDK.Instance.UserName == "Pioneer Jo t");
		});
	}

	[Fact]
	public void AnApprovedFacebookLoginUploadsTheProfileThatTheSameAccountsLoginOnANewProfileDownloads()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Scenes.Type("addCoins 777");
			Press("SettingsButton");
			// The next login is approved for account 1001; logging in uploads the profile with the
			// 777 coins added.
			Facebook.Unity.FB.ApproveNextLogin("1001");
			Press("LoginToFacebookButton");
			PlayTests.Until(() => FBManager.IsLoggedIn && Find<Text>("LoginToFacebookButtonText").text == Localizer.text("LOGOUT_FROM_FACEBOOK"));
			FrameLoop.Run(60);
			// The coin count is taken after the upload, to compare with what the new profile
			// downloads.
			int coins = GameData.Instance.getCoins();
			Press("LoginToFacebookButton");
			Assert.False(FBManager.IsLoggedIn);

			// The reset starts a new player in the Game scene; skiptut takes it back to the menu
			// with a different coin count.
			Scenes.Type("resetProfile");
			PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && !TransitionManager.Instance.isTransitioning(), 900);
			Scenes.Type("skiptut");
			MenuStateManager menu = InTheMenu();
			Assert.NotEqual(coins, GameData.Instance.getCoins());
			Press("SettingsButton");
			Facebook.Unity.FB.ApproveNextLogin("1001");
			Press("LoginToFacebookButton");
			// Logging the same account in on the new profile asks whether to continue the saved
			// progress; accepting downloads it, and the coins match.
			PlayTests.Until(() => menu.PopupScreen.IsOpened());
			Assert.Equal(Localizer.text("FACEBOOK_CONTINUE_PROGRESS"), menu.PopupScreen.PopupText.text);
			Press("OkButton", "PopupScreen");
			PlayTests.Until(() => GameData.Instance.getCoins() == coins, 900);
			InTheMenu();
			Assert.Equal("1001", GameData.Instance.GetPlayerFaceBookID());
		});
	}

	[Fact]
	public void WithCardsEnoughForAnUpgradeTheSkillsAndGearBadgesShowTheirCount()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			SkillsNotificationHandler skills = Find<SkillsNotificationHandler>("SkillsButton"), gear = Find<SkillsNotificationHandler>("GearButton");
			Assert.False(gear.NotificationObject.activeSelf);
			// After one card of each skill, the gear badge counts 3 upgrades and the skills badge
			// stays off.
			Scenes.Type("tokens 1"); // a card of each skill that the player has: the gear's grenade, turret and medkit, no locked passive skill
			FrameLoop.Run(2);
			Assert.True(gear.NotificationObject.activeSelf);
			Assert.Equal("3", gear.SkillsCountText.text);
			Assert.False(skills.NotificationObject.activeSelf);
		});
	}

	[Fact]
	public void TheRateUsPopupShowsAfterTheThirdMissionAndNotAgainOnceAnswered()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Scenes.Type("unLvl 3"); // the three missions won
			FrameLoop.Run(2);
			InTheMenu();
			// Three missions won give 2 as the highest completed level, the third mission's.
			Assert.Equal(2, GameData.Instance.getHighestCompletedLevel());
			Press("RateUsButton");
			// The rate button opens the store page and hides the popup for good; it stays hidden
			// after MainMenu is loaded again.
			Assert.Equal(GameData.GetStoreGameURL(), Application.lastOpenedURL);
			Assert.Null(GameObject.Find("RateUsPopup"));
			Scenes.Type("loadscene MainMenu");
			FrameLoop.Run(2);
			InTheMenu();
			Assert.Null(GameObject.Find("RateUsPopup"));
		});
	}

	[Fact]
	public void TheConsolesGalaxyResetShowsItsPopupWhoseClaimGivesItsGems()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Scenes.Type("galreset");
			FrameLoop.Run(2);
			// The reset's popup offers 100 gems; a fresh profile has none, so claiming leaves
			// exactly 100.
			Assert.Equal("CLAIM 100", Find<Text>("GalaxyResetClaimText").text);
			Press("GalaxyResetClaimButton");
			Assert.Equal(100, GameData.Instance.getGems());
			// The popup was instantiated from a prefab, hence the "(Clone)" name; claiming removes
			// it.
			Assert.Null(GameObject.Find("GalaxyResetPopup(Clone)"));
		});
	}

	/// <summary>The back key pressed, and the frames that it takes.</summary>
	static void Back()
	{
		Input.PressKey(KeyCode.Escape);
		// Ten frames pass before checking what the key closed.
		FrameLoop.Run(10);
	}

	/// <summary>The popup shown closes with its close button, and once opened again, with the back key.</summary>
	static void ClosesWithItsButtonAndTheBackKey(GameObject popup, string close, string open)
	{
		// The popup is expected open on entry; it is reopened by pressing the open button before
		// the back key is tried.
		Press(close);
		Assert.False(popup.activeSelf);
		Press(open);
		Back();
		Assert.False(popup.activeSelf);
	}

	[Fact]
	public void TheLiveEventsRankOpensTheRankLadderWithEachRanksRewardThatItsCloseButtonAndTheBackKeyClose()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Press("LiveEventsButton");
			// A fresh profile is at the RECRUIT rank.
			Assert.Equal("RECRUIT", Find<RankPointsHandler>("RankPoints").currentRankTitle.text);
			Press("RankPoints");
			GameObject ladder = GameObject.Find("RankPopup");
			// The ladder has one flag for each rank in the profile's rank list.
			Assert.Equal(GameData.Instance.GetAllRanks().Length, ladder.GetComponentsInChildren<RankFlagHandler>().Length);
			Text reward = Find<RankRewardHandler>("RankReward").nextRankReward;
			Assert.Equal("COINS: 200", reward.text); // the next rank's
			// Choosing RANK_4 changes the reward text to the rare chest's name and previews
			// SERGEANT as a rank further on.
			Press("RankFlagButton", "RANK_4");
			Assert.Equal(Localizer.text(ChestsConfig.Instance.GetChest("RARE_CHEST").ChestName), reward.text);
			Assert.Equal(("FURTHER RANK", "SERGEANT"), (Find<RankFlagPreviewHandler>("RankPreview").rankStatus.text, Find<RankFlagPreviewHandler>("RankPreview").currentRankTitle.text));
			ClosesWithItsButtonAndTheBackKey(ladder, "RankCloseButton", "RankPoints");
		});
	}

	[Fact]
	public void TheTrophyRoomsInfoListsTheTiersUnlocksAndCardsAndClosesWithItsButtonAndTheBackKey()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Press("TrophyRoomButton");
			Press("TrophyInfoButton");
			GameObject info = GameObject.Find("TrophyInfoPopup");
			// Bronze, Silver and Gold multiply cards by 5, 10 and 20 in turn.
			Assert.Equal(new[] { "x5", "x10", "x20" }, new[] { "Bronze", "Silver", "Gold" }.Select(t => Find<Text>(t + "CardsMultiplier").text));
			Assert.Equal(4, Find<RectTransform>("TrophyInfoUnlocks").childCount);
			ClosesWithItsButtonAndTheBackKey(info, "TrophyInfoCloseButton", "TrophyInfoButton");
		});
	}

	[Fact]
	public void OnThisUnknownGraphicsDeviceTheMenuSetsTheLowQualityAtHalfResolution()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			Assert.Equal(QualityManager.LOW_QUALITY, QualityManager.GetSelectedQuality());
			// The low quality setting here means 960 by 540 at 25 frames a second.
			Assert.Equal((960, 540, 25), (Screen.width, Screen.height, Application.targetFrameRate));
		});
	}

	[Fact]
	public void TheShopsBadgeCountsTheReadyFreeChestsAndGoesOnceTheyAreOpened()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			ShopNotificationHandler badge = Find<ShopNotificationHandler>("ShopButton");
			Assert.Equal("5", badge.NotificationsAmountText.text); // the special offer, free coins and gems, two chests
			Press("ShopButton");
			Press("FreeCoinsTile");
			Press("FreeGemsTile");
			FrameLoop.Run(240); // the special offer seen for three seconds
			// Claiming the free coins and gems and seeing the special offer take 3 from the count
			// of 5, leaving the two chests.
			Assert.Equal("2", badge.NotificationsAmountText.text);
			Assert.True(badge.NotificationObject.activeSelf && Find<FreeChestNotificationHandler>("FreeChest0").NotificationImage.activeSelf);
			foreach (string chest in new[] { "FreeChest0", "FreeChest1", "FreeChest0" }) // the first new chest comes at once, the next in 5 and 15 minutes
			{
				Press(chest);
				Press("TapToOpen");
				FrameLoop.Run(300);
				Press("ChestContinueButton");
			}
			// Once the three chests are opened, and while the next is not yet ready, the shop's
			// badge is hidden.
			Assert.False(badge.NotificationObject.activeSelf);
		});
	}
}
