/*
 * Tests start SWIMManager as the loading scene does and drive it against SwimServer: check-in,
 * name and time, profile upload and download, server messages, leaderboards, and the server errors
 * that stop loading. StartSwim resets the static state a previous start left, writes SWIM's Swrve
 * settings, adds the managers, steps one frame, then calls the Facebook init callback, and
 * CheckedIn waits on top of that for SocialSDK's check-in. Until steps frames until a condition
 * holds or fails the test. Each start resets the server unless a test must see what an earlier
 * start stored there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Game.Tests;
using Swim.Social;
using SwrveUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// SWIM's jobs as the loading scene starts them: SWIMManager against the server stand-in, set up by Swrve's remote configuration.
public class SwimJobsTests
{
	/// <summary>
	/// Profile sync on, with an address and a port; the theory below turns sync off or leaves out
	/// the port.
	/// </summary>
	const string SwimSettings = "{ \"SWIM\": { \"ProfileSyncEnabled\": \"true\", \"ServerAddress\": \"localhost\", \"ServerPort\": \"7000\" } }";

	// Unity starts each run with fresh statics; one test process runs many starts.
	static void Static(Type type, string name, object value)
	{
		// Writes a static field of any access level, and when no field has that name, the static
		// property with it.
		const BindingFlags any = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		FieldInfo field = type.GetField(name, any);
		if (field != null) field.SetValue(null, value);
		else type.GetProperty(name, any).SetValue(null, value);
	}

	internal static void Until(Func<bool> done, int frames = 600)
	{
		// Steps at most frames frames, stopping once done() holds; the assert calls done() once
		// more, so a condition never met fails the test.
		for (int i = 0; i < frames && !done(); i++) FrameLoop.Step();
		Assert.True(done());
	}

	// The loading scene's managers; Facebook's SDK reports itself up, and SWIM starts once Swrve's resources came.
	internal static SWIMManager StartSwim(string swrveResources = SwimSettings, bool resetServer = true)
	{
		// Resets the frame loop and, unless a test keeps its accounts, the server; then clears
		// SWIMManager's statics so this start initializes and asks for messages again, and lets
		// the loading scene proceed.
		FrameLoop.Reset();
		if (resetServer) SwimServer.Reset();
		Static(typeof(SWIMManager), "IsInitialized", false);
		Static(typeof(SWIMManager), "needGetMessages", true);
		Static(typeof(SWIMManager), "getMessagesAntiFloodCounter", 0f);
		Static(typeof(SWIMManager), "lastProfileSentDateTime", DateTime.MinValue);
		Static(typeof(LoadSceneChange), "holdOnLoading", false);
		// The callback holds an empty action before the managers come; after their first frame the
		// test calls whatever it holds then, acting as Facebook's SDK finishing its start.
		FBManager.OnFBSDKInitialized = () => { };
		// The settings are written before the Swrve component is added, since they are read from
		// this file.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile), swrveResources);
		Inspector.Add<SwrveComponent>("Swrve");
		// GameData is filled from the inspector JSON in Resources before the managers that read it
		// are added.
		JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("Inspector/GameData").text, new GameObject("GameData").AddComponent<GameData>());
		Inspector.Add<InternetConnectionManager>("InternetConnectionManager");
		Inspector.Add<TransitionManager>("TransitionManager");
		SWIMManager swim = Inspector.Add<SWIMManager>("SWIMManager");
		FrameLoop.Step();
		FBManager.OnFBSDKInitialized();
		return swim;
	}

	static SWIMManager CheckedIn(bool resetServer = true)
	{
		SWIMManager swim = StartSwim(SwimSettings, resetServer);
		// Waits until SocialSDK exists and has checked in; the extra frame lets the managers act
		// on the check-in.
		Until(() => SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn);
		FrameLoop.Step();
		return swim;
	}

	[Fact]
	public void SwimConnectsChecksInAndKeepsThePlayersName()
	{
		SWIMManager swim = CheckedIn();
		GameData.Instance.setPlayerName("Nova");
		// Two frames let the new name reach SocialSDK.
		FrameLoop.Run(2);

		Assert.Equal(EConnectionState.FinishedInitialization, SocialSDK.Instance.ConnectionState);
		Assert.True(swim.IsProfileSyncFeaturesEnabled);
		Assert.True(SocialSDK.Instance.AccountID > 0);
		Assert.Equal(SocialSDK.Instance.AccountID, swim.GetAccountId());
		// The server's time has to lie within 5 seconds of the machine's UTC clock.
		Assert.InRange((swim.GetCurrentServerTime() - DateTime.UtcNow).TotalSeconds, -5, 5);
		Assert.Equal("Nova", SocialSDK.Instance.UserName);
	}

	[Theory]
	[InlineData("{ \"SWIM\": { \"ProfileSyncEnabled\": \"false\", \"ServerAddress\": \"localhost\", \"ServerPort\": \"7000\" } }", false)]
	[InlineData("{ \"SWIM\": { \"ProfileSyncEnabled\": \"true\", \"ServerAddress\": \"localhost\" } }", null)]
	public void SwimStaysOffWhenSwrveDisablesItOrNamesNoServer(string swrveResources, bool? enabled)
	{
		// With sync off the flag reads false; with no port it stays null, and in both cases
		// SocialSDK is never created.
		SWIMManager swim = StartSwim(swrveResources);
		FrameLoop.Run(10);
		Assert.Equal(enabled, swim.IsProfileSyncFeaturesEnabled);
		Assert.False(SWIMManager.IsInitialized);
		Assert.Null(SocialSDK.Instance);
		bool failed = false;
		// Without initialization the upload calls its failure callback at once, since the assert
		// follows with no frame stepped.
		swim.UploadProfileToRemote("profile", () => { }, () => failed = true);
		swim.ChangeName("Nova");
		Assert.True(failed);
	}

	[Fact]
	public void ProfileUploadedIsDownloadedIntoAFreshGameData()
	{
		SWIMManager swim = CheckedIn();
		GameData.Instance.addCoins(321, "Test");
		GameData.Instance.addGems(12, "Test");
		GameData.Instance.addXp(5000);
		int coins = GameData.Instance.getCoins(), gems = GameData.Instance.getGems(), level = GameData.Instance.getPlayerLevel();
		bool uploaded = false;
		swim.UploadProfileToRemote(GameData.Instance.getPlayerDataAsBase64(), () => uploaded = true, () => { });
		Until(() => uploaded);
		// Destroying GameData and wiping PlayerPrefs leaves the next start a new profile, while
		// the server, not reset, keeps the uploaded one.
		UnityEngine.Object.DestroyImmediate(GameData.Instance.gameObject);
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();

		swim = CheckedIn(resetServer: false);
		// The new profile's coins differ before the download, so the equal coins checked after it
		// come from the download.
		Assert.NotEqual(coins, GameData.Instance.getCoins());
		bool downloaded = false;
		// The downloaded base64 profile is loaded into the new GameData with
		// setPlayerDataFromBase64.
		swim.DownloadRemoteProfile(profile => { GameData.Instance.setPlayerDataFromBase64(profile); downloaded = true; }, () => { });
		Until(() => downloaded);

		Assert.Equal(coins, GameData.Instance.getCoins());
		Assert.Equal(gems, GameData.Instance.getGems());
		Assert.Equal(level, GameData.Instance.getPlayerLevel());
	}

	[Fact]
	public void SyncUploadsNothingWithoutFacebookAndDownloadFailsWithNoProfileOnTheServer()
	{
		// Without a Facebook login the sync uploads nothing, so the server holds no profile and
		// the download reports failure.
		SWIMManager swim = CheckedIn();
		swim.SyncProfile();
		FrameLoop.Run(2);
		bool failed = false;
		swim.DownloadRemoteProfile(profile => { }, () => failed = true);
		Until(() => failed);
	}

	/// <summary>
	/// Gives PopupHandler each text and button field by name, and starts it inactive so a test can
	/// tell when it was shown.
	/// </summary>
	static PopupHandler Popup(string name)
	{
		PopupHandler popup = Inspector.Add<PopupHandler>(name,
			"TitleText", new GameObject("title").AddComponent<Text>(), "PopupText", new GameObject("text").AddComponent<Text>(),
			"OkButton", new GameObject("ok").AddComponent<Button>(), "OkButtonText", new GameObject("okText").AddComponent<Text>(),
			"BackButton", new GameObject("back").AddComponent<Button>(), "BackButtonText", new GameObject("backText").AddComponent<Text>(),
			"AdditionalButton", new GameObject("more").AddComponent<Button>(), "AdditionalButtonText", new GameObject("moreText").AddComponent<Text>());
		popup.gameObject.AddComponent<ErrorReporting>();
		popup.gameObject.SetActive(false);
		return popup;
	}

	[Fact]
	public void ServerMessagesGiveCurrenciesShowPopupsKeepTournamentEndsAndAreDeleted()
	{
		StartSwim();
		Inspector.Add<Deeplink>("Deeplink");
		MenuStateManager menu = Inspector.Add<MenuStateManager>("MenuStateManager", "PopupScreen", Popup("Popup"));
		menu.enabled = false;
		Until(() => SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn);
		int coins = GameData.Instance.getCoins(), gems = GameData.Instance.getGems();
		int me = SocialSDK.Instance.AccountID;
		// Four messages to this account: 50 gold, 5 diamonds, a popup and a tournament end with
		// tid 7 and sv 900; each effect is checked below.
		SwimServer.SendMessage(me, "gift", "{\"op\":\"add-gold\",\"prms\":{\"v\":50}}");
		SwimServer.SendMessage(me, "gift", "{\"op\":\"add-diamonds\",\"prms\":{\"v\":5}}");
		SwimServer.SendMessage(me, "news", "{\"op\":\"popup\",\"prms\":{\"text\":\"Welcome back\"}}");
		SwimServer.SendMessage(me, "control:tournament-end", "{\"tid\":7,\"n\":\"Horde\",\"lid\":2,\"sv\":900,\"bp\":3}");
		FrameLoop.Run(10);

		Assert.Equal(coins + 50, GameData.Instance.getCoins());
		Assert.Equal(gems + 5, GameData.Instance.getGems());
		Assert.True(menu.PopupScreen.gameObject.activeSelf);
		Assert.Equal("INFO", menu.PopupScreen.TitleText.text);
		Assert.Equal("Welcome back", menu.PopupScreen.PopupText.text);
		SWIMManager.TournamentEndMessage end = Assert.Single(GameData.Instance.GetTournamentEndMessages());
		Assert.Equal(7, end.tid);
		Assert.Equal(900, end.sv);

		// A new get-messages ask returns none, so every handled message was deleted on the server.
		var ask = SocialSDK.Instance.CreateAsk<GetMessagesAsk>();
		ask.StartExecution();
		FrameLoop.Step();
		Assert.Equal(0, ask.Result_Messages.Length);
	}

	[Fact]
	public void LeaderboardsListJoinScoreAndRankThePlayer()
	{
		CheckedIn();
		LeaderboardController boards = Inspector.Add<LeaderboardController>("LeaderboardController");
		FrameLoop.Step();
		List<TournamentData> tournaments = null;
		int before = 0, joined = 0, board = 0;
		bool scored = false;
		List<PlayerRecord> top = null;
		PlayerRecord mine = null;
		boards.GetTournaments((ok, list) => tournaments = list);
		// Asked before joining, tournament 1 has no leaderboard and the id comes back −1.
		boards.GetLeaderboardId(1, (ok, id) => before = id);
		// Joining league 2 of tournament 1 returns the new board's id, which the later lookup must
		// match.
		boards.JoinTournament(1, 2, (ok, id) => joined = id);
		FrameLoop.Step();
		boards.GetLeaderboardId(1, (ok, id) => board = id);
		FrameLoop.Step();
		// A rival scores 900 on the server before the player's 500, so the top list holds the
		// rival first and the player second.
		int rival = SwimServer.CreateAccount("Rival");
		SwimServer.SetScore((uint)board, rival, 900);
		boards.setScore(board, 500, ok => scored = ok);
		FrameLoop.Step();
		boards.getScores(board, 0, 10, (ok, list) => top = list);
		boards.getPlayerScore(board, (ok, record) => mine = record);
		FrameLoop.Step();

		Assert.Equal(new[] { 1, 2, 3 }, tournaments.Find(t => t.id == 1).data.ConvertAll(l => l.id));
		Assert.Equal(-1, before);
		Assert.True(joined > 0);
		Assert.Equal(joined, board);
		Assert.True(scored);
		Assert.Equal(new[] { "Rival", GameData.Instance.getPlayerName() }, top.ConvertAll(r => r.Name));
		Assert.Equal(new[] { 900, 500 }, top.ConvertAll(r => r.Score));
		Assert.Equal(new[] { false, true }, top.ConvertAll(r => r.IsPlayer));
		// The player's record, second in the list, has Position 1, so positions count from 0.
		Assert.Equal(1, mine.Position);
		Assert.Equal(500, mine.Score);
	}

	[Fact]
	public void LeaderboardAsksFailInALeagueTheTournamentLacksAndBeforeCheckIn()
	{
		CheckedIn();
		LeaderboardController boards = Inspector.Add<LeaderboardController>("LeaderboardController");
		FrameLoop.Step();
		bool joinedOk = true;
		int joined = 0;
		// Tournament 1 has leagues 1 to 3, so joining league 99 fails and returns −1.
		boards.JoinTournament(1, 99, (ok, id) => { joinedOk = ok; joined = id; });
		FrameLoop.Step();
		Assert.False(joinedOk);
		Assert.Equal(-1, joined);

		// After check-out, listing tournaments reports failure.
		SocialSDK.Instance.CheckOut();
		bool listed = true;
		boards.GetTournaments((ok, list) => listed = ok);
		FrameLoop.Step();
		Assert.False(listed);
	}

	// The loading scene with its error popup; the player has been through the tutorial, so errors hold the loading.
	static PopupHandler LoadingWithServerError(Action serverError)
	{
		// The first start checks in and saves a finished tutorial; then the error is set on the
		// server, and the second start keeps those accounts and waits until the error popup shows.
		CheckedIn();
		GameData.Instance.completeTutorial();
		GameData.Instance.savePlayerData();
		FrameLoop.Step();
		serverError();
		StartSwim(SwimSettings, resetServer: false);
		PopupHandler popup = Popup("ErrorPopup");
		Inspector.Add<LoadSceneChange>("LoadSceneChange", "popupHandler", popup);
		Until(() => popup.gameObject.activeSelf);
		return popup;
	}

	[Theory]
	[InlineData("maintenance", "(error: 2.503.0)")]
	[InlineData("ban", "(error: 2.403.90)")]
	[InlineData("version", "(error: 2.403.110)")]
	public void ServerErrorsStopTheLoadingWithTheirCode(string error, string code)
	{
		PopupHandler popup = LoadingWithServerError(() =>
		{
			// Each case sets one server condition: maintenance mode, a ban, or a required version
			// of 999.0.
			if (error == "maintenance") SwimServer.Maintenance = true;
			if (error == "ban") SwimServer.Ban(1, "cheating", "speed hack", "");
			if (error == "version") SwimServer.RequiredVersion = "999.0";
		});
		// The popup's text ends with the case's error code, and only the matching flag below is
		// set.
		Assert.EndsWith(code, popup.PopupText.text);
		Assert.Equal(error == "maintenance", SWIMManager.Instance.IsSwimInMaintenanceMode);
		Assert.Equal(error == "ban", SWIMManager.Instance.ConnectionService.SwimPlayerIsBanned);
	}

	[Fact]
	public void PlannedMaintenanceShowsItsMessageAndEnd()
	{
		PopupHandler popup = LoadingWithServerError(() =>
		{
			SwimServer.Maintenance = true;
			SwimServer.MaintenanceMessage = "Back at {0}";
			// Maintenance ends an hour after the server's now, and the message's {0} takes that
			// end, so the text starts with "Back at ".
			SwimServer.MaintenanceEndTime = SwimServer.Now + 3600;
		});
		Assert.StartsWith("Back at ", popup.PopupText.text);
		Assert.EndsWith("(error: 2.510.0)", popup.PopupText.text);
	}

	[Fact]
	public void WithoutInternetNothingConnectsAndNothingThrows()
	{
		StartSwim();
		Inspector.Add<LoadSceneChange>("LoadSceneChange", "popupHandler", Popup("ErrorPopup"));
		// Set after the managers start, so the lost connection holds through the 600 frames.
		Application.internetReachability = NetworkReachability.NotReachable;
		// Console output is captured for the 600 frames and restored in finally even if a frame
		// throws; the log must hold no exception.
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try { FrameLoop.Run(600); }
		finally { Console.SetOut(console); }
		Assert.DoesNotContain("Exception", log.ToString());
		Assert.False(InternetConnectionManager.Instance.isConnected());
		Assert.False(InternetConnectionManager.Instance.getInternetReachability());
		Assert.False(SocialSDK.Instance.IsCheckedIn);
	}
}
