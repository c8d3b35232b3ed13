/*
 * Three xUnit tests start from MenuJobsTests.Loading and drive the scene with FrameLoop. The first
 * marks every trophy-room completion flag and then checks that no overlay comes back. The second
 * sets the device offline only around one click. The third counts a private field after a console
 * command. Dispose runs after every test.
 */
using Play;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A completed menu tutorial that does not start again, the data privacy link offline, the memory checker (the tutorials are led from the start in MenuStartTests).
public class TutorialFlowsTests : System.IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test and disposes it afterwards, so FrameLoop and all
	/// saved PlayerPrefs are wiped before the next test starts.
	/// </summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	[Fact]
	public void ACompletedFlowDoesNotStartAgain()
	{
		MenuJobsTests.Loading();
		MenuStateManager menu = MenuJobsTests.MainMenu();
		// Right after the main menu loads, none of the three menu tutorial overlays may be active.
		Assert.False(menu.TutorialDailyReward.gameObject.activeSelf || menu.TutorialAbilityUpgrade.gameObject.activeSelf || menu.TutorialUpgradeGear.gameObject.activeSelf);

		PioneerTrophies trophies = TrophyJobsTests.Config();
		GameData gameData = TrophyJobsTests.StartGame(trophies);
		// The trophy-room tutorial is marked done three ways: the general completion, the room's
		// own flag and the FinishTutorial trophy.
		gameData.completeTutorial();
		gameData.tutorialTrophyRoomCompleted = true;
		TrophiesManager.SetTrophyProgressToCompleted(trophies.FinishTutorial);
		TrophyRoomPanelHandler room = TrophyJobsTests.Room(trophies);
		// The tile template gets a Button under its claim parent and is switched on before the
		// frames run, so the tutorial must stay hidden even with such a tile present.
		new GameObject("claim", typeof(RectTransform), typeof(Button)).transform.SetParent(room.TrophyTileTemplate.ClaimParent.transform);
		room.TrophyTileTemplate.gameObject.SetActive(true);
		FrameLoop.Run(2);
		Assert.False(room.TutorialTrophyRoom.gameObject.activeSelf);
	}

	[Fact]
	public void DataPrivacyLinkOfflineShowsTheNoConnectionPopupWithItsErrorCodeAndOkClosesIt()
	{
		MenuJobsTests.Loading();
		// Reachability is NotReachable only until the click returns, so the popup can come only
		// from the check made during the click.
		Application.internetReachability = NetworkReachability.NotReachable;
		PopupHandler popup = Scenes.Add<PopupHandler>();
		popup.gameObject.AddComponent<ErrorReporting>();
		// The popup starts inactive, so the later activeSelf check shows that the click opened it.
		popup.gameObject.SetActive(false);
		FrameLoop.Step();
		Game.Tests.Inspector.Add<DataPrivacyUnityButton>("privacy link", "noConnectionPopup", popup).DataPrivacyUnityButtonClicked();
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal("NO CONNECTION", popup.TitleText.text);
		Assert.Contains("(error: 0.100.0)", popup.PopupText.text);
		// The popup offers only OK; the back button stays hidden.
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
		// After these frames, the private leakChecks count read through Inspector.Get has to fall
		// between 1 and 3, a loose window for one check a second.
		FrameLoop.Run(200);
		MemoryChecker checker = Object.FindObjectOfType<MemoryChecker>();
		Assert.InRange((int)Game.Tests.Inspector.Get(checker, "leakChecks"), 1, 3);
	}
}
