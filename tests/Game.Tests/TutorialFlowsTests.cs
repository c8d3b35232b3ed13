using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The menu tutorials that lead to the daily reward and through the trophy room.
public class TutorialFlowsTests : System.IDisposable
{
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	[Fact]
	public void DailyRewardTutorialLeadsFromTheStoreToPlayAndSavesTheTutorialDone()
	{
		GameData gameData = MenuJobsTests.Loading(false, "{}");
		Game.Tests.Inspector.Set(gameData, "_pioneerTrophies", TrophyJobsTests.Config());
		gameData.IncreaseTotalFreeChests();
		new GameObject("Main Camera", typeof(Camera), typeof(CameraMain)) { tag = "MainCamera" };
		Scenes.Add<PushNotificationsManager>();
		Scenes.Add<CheckInternetConnection>().enabled = false;
		TutorialManager overlay = TutorialJobsTests.Overlay();
		overlay.TutorialHint.gameObject.AddComponent<CanvasGroup>();
		TutorialDailyReward tutorial = Scenes.Add<TutorialDailyReward>();
		tutorial.ScrollHandler.gameObject.AddComponent<ScrollRect>();
		Transform hand = overlay.TutorialHandHandler.handRoot.transform;
		tutorial.StoreNavigationButton.transform.position = new Vector3(100, 50, 0);
		FrameLoop.Run(30);
		Assert.True(tutorial.StoreNavigationButton.GetComponent<Canvas>().overrideSorting);
		Assert.NotEqual(Vector3.zero, hand.position);

		tutorial.StoreNavigationButton.GetComponent<Button>().onClick.Invoke();
		FrameLoop.Step();
		Assert.True(tutorial.PopupHandler.gameObject.activeSelf);
		tutorial.PopupHandler.OkButton.onClick.Invoke();
		FrameLoop.Run(10);
		Assert.NotNull(tutorial.PlayNavigationButton.GetComponent<Canvas>());
		Assert.False(gameData.tutorialDailyRewardsCompleted);

		tutorial.PlayNavigationButton.GetComponent<Button>().onClick.Invoke();
		Assert.False(overlay.BackgroundFade.gameObject.activeSelf);
		FrameLoop.Step();
		FrameLoop.Reset(); // the next start reads the saved profile
		gameData = Scenes.Add<GameData>();
		FrameLoop.Step();
		Assert.True(gameData.tutorialDailyRewardsCompleted);
	}

	[Fact]
	public void TrophyRoomTutorialLeadsThroughTheFirstClaimAndSavesItsFlag()
	{
		PioneerTrophies trophies = TrophyJobsTests.Config();
		GameData gameData = TrophyJobsTests.StartGame(trophies);
		gameData.tutorialFirstGameplayCompleted = gameData.tutorialAbilityUpgradeCompleted = gameData.tutorialSecondGameplayCompleted = true;
		gameData.tutorialGearUpgradeCompleted = gameData.tutorialMedkitGameplayCompleted = gameData.tutorialDailyRewardsCompleted = true;
		TrophiesManager.SetTrophyProgressToCompleted(trophies.FinishTutorial); // as the daily-reward tutorial ends
		Scenes.Add<AndroidBackButtonManager>();
		new GameObject("Main Camera", typeof(Camera), typeof(CameraMain)) { tag = "MainCamera" };
		TutorialManager overlay = TutorialJobsTests.Overlay();
		overlay.TutorialHint.gameObject.AddComponent<CanvasGroup>();
		Button fade = overlay.BackgroundFade.gameObject.AddComponent<Button>();
		TrophyRoomPanelHandler room = TrophyJobsTests.Room(trophies);
		new GameObject("claim", typeof(RectTransform), typeof(Button)).transform.SetParent(room.TrophyTileTemplate.ClaimParent.transform);
		room.TrophyTileTemplate.gameObject.SetActive(true); // a prefab: its tiles are active from the start
		TutorialTrophyRoom tutorial = room.TutorialTrophyRoom;
		tutorial.CardsContinue.AddComponent<Button>();
		tutorial.Fade.AddComponent<Button>();
		FrameLoop.Run(30);
		Assert.True(tutorial.gameObject.activeSelf);
		Assert.True(overlay.BackgroundFade.gameObject.activeSelf);
		Transform hand = overlay.TutorialHandHandler.handRoot.transform;
		Vector3 handAtHint = hand.position;

		fade.onClick.Invoke();
		FrameLoop.Run(30);
		Assert.True(tutorial.FirstTrophy.GetComponent<Canvas>().overrideSorting);
		Assert.NotEqual(handAtHint, hand.position);

		tutorial.ClaimReward.GetComponent<Button>().onClick.Invoke();
		FrameLoop.Step();
		Assert.Null(tutorial.FirstTrophy.GetComponent<Canvas>());
		tutorial.CardsContinue.GetComponentInChildren<Button>().onClick.Invoke();
		Assert.False(gameData.tutorialTrophyRoomCompleted);
		tutorial.Fade.GetComponentInChildren<Button>().onClick.Invoke();
		Assert.True(gameData.tutorialTrophyRoomCompleted);
		FrameLoop.Run(70);
		Assert.False(overlay.BackgroundFade.gameObject.activeSelf);
	}

	[Fact]
	public void ACompletedFlowDoesNotStartAgain()
	{
		MenuJobsTests.Loading();
		MenuStateManager menu = MenuJobsTests.MainMenu();
		Assert.False(menu.TutorialDailyReward.gameObject.activeSelf || menu.TutorialAbilityUpgrade.gameObject.activeSelf || menu.TutorialUpgradeGear.gameObject.activeSelf);

		PioneerTrophies trophies = TrophyJobsTests.Config();
		GameData gameData = TrophyJobsTests.StartGame(trophies);
		gameData.completeTutorial();
		gameData.tutorialTrophyRoomCompleted = true;
		TrophiesManager.SetTrophyProgressToCompleted(trophies.FinishTutorial);
		TrophyRoomPanelHandler room = TrophyJobsTests.Room(trophies);
		new GameObject("claim", typeof(RectTransform), typeof(Button)).transform.SetParent(room.TrophyTileTemplate.ClaimParent.transform);
		room.TrophyTileTemplate.gameObject.SetActive(true);
		FrameLoop.Run(2);
		Assert.False(room.TutorialTrophyRoom.gameObject.activeSelf);
	}

	[Fact]
	public void DataPrivacyLinkOfflineShowsTheNoConnectionPopupWithItsErrorCodeAndOkClosesIt()
	{
		MenuJobsTests.Loading();
		Application.internetReachability = NetworkReachability.NotReachable;
		PopupHandler popup = Scenes.Add<PopupHandler>();
		popup.gameObject.AddComponent<ErrorReporting>();
		popup.gameObject.SetActive(false);
		FrameLoop.Step();
		Game.Tests.Inspector.Add<DataPrivacyUnityButton>("privacy link", "noConnectionPopup", popup).DataPrivacyUnityButtonClicked();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal("NO CONNECTION", popup.TitleText.text);
		Assert.Contains("(error: 0.100.0)", popup.PopupText.text);
		Assert.False(popup.BackButton.gameObject.activeSelf);

		popup.OkButton.onClick.Invoke();
		Assert.False(popup.gameObject.activeSelf);
	}

	[Fact]
	public void MemchkCommandSpawnsTheMemoryCheckerWhichMeasuresEachSecond()
	{
		MenuJobsTests.Loading();
		Game.Tests.Inspector.Add<ConsoleManager>("ConsoleManager");
		FrameLoop.Step();
		ConsoleCommandManager.CallConsoleCommand("memchk");
		FrameLoop.Run(200);
		MemoryChecker checker = Object.FindObjectOfType<MemoryChecker>();
		Assert.InRange((int)Game.Tests.Inspector.Get(checker, "leakChecks"), 1, 3);
	}
}
