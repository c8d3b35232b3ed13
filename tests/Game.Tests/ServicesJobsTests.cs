/*
 * Checks services that the menus and missions rely on. These are an ad manager that pauses audio
 * in the menu and time in a mission while an ad shows and honours the rewarded-video cap, and a
 * Google Play button that falls back to a failure popup when sign-in times out. They also include
 * support and rate-us links, and console commands and debug canvas buttons that change the saved
 * profile. Static switches on AdvertisementManager and MobileAds carry over between tests, so the
 * ad test sets them at its start and puts them back in its finally block.
 */
using GoogleMobileAds.Api;
using Scripts.Game.Platform;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Inspector;

// The services' jobs: ads, sign-in, support and the debug console.
public class ServicesJobsTests
{
	[Fact]
	public void AdsPauseAudioWhileTheyShowAndTimeInAMissionAndTheRewardedCapHoldsVideosBack()
	{
		FrameLoop.Reset();
		Add<InternetConnectionManager>("InternetConnectionManager");
		Add<MainThreadExecManager>("MainThreadExecManager");
		Add<AdFadeManager>("AdFadeManager", "Fade", new GameObject("AdFade"));
		var ads = Add<AdvertisementManager>("AdvertisementManager");
		float shownAtScale = -1;
		bool audioPausedWhileShown = false;
		// Records the time scale and the audio pause at the moment an ad takes over the game flow.
		AdvertisementManager.GameFlowSuspend = () => { shownAtScale = Time.timeScale; audioPausedWhileShown = AudioListener.pause; };
		try
		{
			AdvertisementManager.RemoveInterstitials = false; // a new session (an earlier test's start may have turned them off)
			AdvertisementManager.InterstitialSystemActive = true;
			// Lets ad requests be filled in this run.
			MobileAds.Fill = true;
			ads.NetworkNotifierOnOnConnectivityChanged(true); // back online: a failed interstitial is asked for again
			FrameLoop.Run(150);
			Assert.True(ads.HasInterstitial());
			int shown = AdvertisementManager.NumberOfInterstitialsShownThisSession;

			SceneManager.LoadScene("MainMenu"); // back from a mission: the menu's time runs on, its audio pauses
			FrameLoop.Step();
			// Set before the component is added, so its start finds the request; the component is
			// expected to clear it after showing.
			BackFromGameplayInterstitial.RequestShow = true;
			Add<BackFromGameplayInterstitial>("MainMenu");
			FrameLoop.Step();
			Assert.Equal(1f, shownAtScale);
			Assert.True(audioPausedWhileShown);
			Assert.False(BackFromGameplayInterstitial.RequestShow);
			Assert.Equal(shown + 1, AdvertisementManager.NumberOfInterstitialsShownThisSession);
			// One frame after the ad, audio is expected to be running again.
			FrameLoop.Step();
			Assert.False(AudioListener.pause);

			Assert.True(ads.HasRewardedVideo());
			// Setting the cap to the number of videos already shown reaches it, so no video is
			// offered; the cap goes back to 20 straight after.
			AdvertisementManager.RewardedFreqCapOverall = AdvertisementManager.NumberOfRewardedVideosShownThisSession;
			Assert.False(ads.HasRewardedVideo());
			AdvertisementManager.RewardedFreqCapOverall = 20;

			SceneManager.LoadScene("Game"); // a video in a mission stops its time too
			FrameLoop.Step();
			bool? watched = null;
			ads.ShowRewardedVideo(result => watched = result);
			// Time is already stopped inside ShowRewardedVideo, before any frame runs.
			Assert.Equal(0f, shownAtScale);
			FrameLoop.Run(2);
			Assert.True(watched);
			Assert.Equal(1f, Time.timeScale);
			Assert.False(AudioListener.pause);
		}
		finally
		{
			MobileAds.Fill = false;
			AdvertisementManager.GameFlowSuspend = null;
			AdvertisementManager.RewardedFreqCapOverall = 20;
		}
	}

	[Fact]
	public void GooglePlayButtonShowsTheFailurePopupWhenTheSignInTimesOut()
	{
		MenuJobsTests.Loading();
		var fade = new GameObject("Fade");
		Add<FadeManager>("FadeManager", "Fade", fade);
		Text caption = new GameObject("caption").AddComponent<Text>();
		var popup = Add<PopupHandler>("Popup", "OkButton", new GameObject("ok").AddComponent<Button>(), "TitleText", caption, "PopupText", new GameObject("text").AddComponent<Text>(), "OkButtonText", new GameObject("okText").AddComponent<Text>());
		popup.gameObject.SetActive(false);
		var menu = new GameObject("MenuStateManager").AddComponent<MenuStateManager>();
		menu.PopupScreen = popup;
		menu.enabled = false; // only its popup is this job's
		Button achievements = new GameObject("achievements").AddComponent<Button>();
		var button = Add<GooglePlayGamesButton>("GooglePlayGamesButton", "achievementsButton", achievements, "leaderboardsButton", new GameObject("leaderboards").AddComponent<Button>(), "ButtonText", new GameObject("label").AddComponent<Text>());
		FrameLoop.Step();
		button.gameObject.SetActive(true); // the settings panel shows it

		button.ChangeStatus();
		Assert.True(fade.activeSelf);
		// After 540 frames the sign-in is still pending; the failure popup is expected within the
		// next 80.
		FrameLoop.Run(540);
		Assert.False(popup.gameObject.activeSelf);
		FrameLoop.Run(80);
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal(Localizer.text("GOOGLE_PLAY_FAIL_CAPTION"), caption.text);
		// A failed sign-in puts the button back to its login label and hides the achievements
		// button.
		Assert.Equal(Localizer.text("LOGIN_TO_GOOGLE"), ((Text)Get(button, "ButtonText")).text);
		Assert.False(achievements.gameObject.activeSelf);

		popup.OkButton.onClick.Invoke();
		Assert.False(fade.activeSelf);
	}

	[Fact]
	public void SupportOpensTheSiteThatSwrveNamesWithThePlayersIdsAndRateUsOpensTheStore()
	{
		// Loading with a resources file whose SupportURL the support button should open.
		GameData gameData = MenuJobsTests.Loading(true, "{ \"Support\": { \"SupportURL\": \"http://support.local/ticket\" } }");
		try
		{
			Add<Swim.Social.SocialSDK>("SocialSDK");
			var support = new GameObject("SupportButton", typeof(DrasaTix.BranoTix.BranoTix)).AddComponent<SupportButton>();
			var rateUsPopup = new GameObject("RateUsPopup");
			var rateUs = Add<RateUsPopupHandler>("RateUs", "PopupContainer", rateUsPopup);
			FrameLoop.Step();

			support.SupportButtonClicked();
			Assert.StartsWith("http://support.local/ticket?appid=", Application.lastOpenedURL);
			// The ampersands on both sides place sid and aid between other query parameters.
			Assert.Contains("&sid=" + SwrveComponent.Instance.SDK.UserId + "&", Application.lastOpenedURL);
			Assert.Contains("&aid=" + Swim.Social.SocialSDK.Instance.AccountID + "&", Application.lastOpenedURL);

			rateUs.RateUsButtonClicked();
			Assert.Equal(GameData.GetStoreGameURL(), Application.lastOpenedURL);
			// Rating marks the popup as seen in the profile and closes its container.
			Assert.True(gameData.SawRateUsPopup);
			Assert.False(rateUsPopup.activeSelf);
		}
		finally { System.IO.File.Delete(System.IO.Path.Combine(Application.persistentDataPath, SwrveUnity.SwrveSDK.ResourcesFile)); }
	}

	[Fact]
	public void ConsoleCommandsAndDebugCanvasButtonsActOnTheProfile()
	{
		GameData gameData = MenuJobsTests.Loading();
		Add<ConsoleManager>("ConsoleManager");
		var player = Add<HealthHandler>("Player");
		var canvas = Add<DebugCanvasHandler>("DebugCanvas");
		FrameLoop.Step();
		// Baselines read after start, so the checks below compare differences.
		int coins = gameData.getCoins(), gems = gameData.getGems(), level = gameData.getHighestCompletedLevel();

		ConsoleCommandManager.CallConsoleCommand("addCoins 500");
		ConsoleCommandManager.CallConsoleCommand("addGems 7");
		ConsoleCommandManager.CallConsoleCommand("god 1");
		ConsoleCommandManager.CallConsoleCommand("unLvl 2");
		Assert.Equal(coins + 500, gameData.getCoins());
		Assert.Equal(gems + 7, gameData.getGems());
		Assert.True(player.getGodMode());
		Assert.Equal(level + 2, gameData.getHighestCompletedLevel());

		canvas.addCoins(100);
		// The canvas buttons add to the console's changes, giving 500 + 100 coins and 2 + 1
		// levels.
		canvas.unlockLevels(1);
		Assert.Equal(coins + 600, gameData.getCoins());
		Assert.Equal(level + 3, gameData.getHighestCompletedLevel());
	}
}
