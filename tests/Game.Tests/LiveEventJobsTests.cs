/*
 * Checks the live events' jobs against the SWIM server that SwimJobsTests starts with the Settings
 * JSON. Schedule brings up the loading managers and blocks until LiveEventsController has its
 * tournaments. EntrancePopup, Leaderboard, Tile, Panel and Level build the UI objects these jobs
 * write to, filling their serialized fields through Inspector. Waits run through
 * SwimJobsTests.Until and FrameLoop, and Dispose resets FrameLoop and clears PlayerPrefs, so saved
 * profile data does not carry from one test to the next.
 */
using System.Collections.Generic;
using Game.Tests;
using Swim.Social;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The live events' jobs: the schedule from the SWIM server's tournaments, the events panel, entering an event, sending its time, the leaderboards.
public class LiveEventJobsTests : System.IDisposable
{
	// Swrve's remote configuration of the events: tournament 1 (on the server from its start) is a horde, tournament 2 a boss fight.
	const string Settings = "{ \"SWIM\": { \"ProfileSyncEnabled\": \"true\", \"ServerAddress\": \"localhost\", \"ServerPort\": \"7000\" },"
		+ " \"LiveEvents\": { \"Tournament01_LiveEventConfig\": \"Horde1\", \"Tournament01_GlobalLeaderboardId\": \"900\", \"Tournament02_LiveEventConfig\": \"Boss1\","
		+ " \"TournamentRewards_Level1_League1\": \"[1,1]=300 coins; [2,3]=20 gems\", \"TournamentRankPointsRewards_Level1_League1\": \"[1,1]=50; [2,3]=20\" },"
		+ " \"Horde1\": { \"EventType\": \"Horde\", \"EventLevel\": \"1\", \"MapConfig\": \"HordeMapConfig01\", \"EntranceFee\": \"100 coins\","
		+ " \"EventRewards\": \"500 coins, 20 gems, GoldChest\", \"RankPointsRewards\": \"[10, 5]\", \"WeaponRequirement\": \"rifle 2\","
		+ " \"DifficultyDamageMultiplier\": \"[1,5]=1.5; [6,99]=2\", \"HordeConfig\": \"waves\" },"
		+ " \"Boss1\": { \"EventType\": \"BossFight\", \"EventLevel\": \"2\", \"MapConfig\": \"BossMapConfig01\", \"EntranceFee\": \"5 gems\","
		+ " \"EventRewards\": \"10 gems\", \"RankPointsRewards\": \"[20]\", \"RequiredPlayerLevel\": \"3\", \"WeaponRequirement\": \"\" } }";

	/// <summary>
	/// xUnit makes a new instance for each test and disposes it afterwards, so this cleanup runs
	/// after every test.
	/// </summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	// The loading scene's managers with a boss fight that starts in an hour; the schedule is asked for once SWIM has checked in.
	static LiveEventsController Schedule(System.Action<GameData> profile = null)
	{
		// Cleared before SWIM starts as well, so nothing saved before this test reaches the
		// profile the hook edits.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		SwimJobsTests.StartSwim(Settings);
		// The boss fight starts 3600 s after the server's now and ends an hour later, so it is
		// listed but not yet available.
		SwimServer.AddTournament(2, "Boss", SwimServer.Now + 3600, SwimServer.Now + 7200, 4);
		// The hook runs after SWIM starts and before the controllers are added, so its values are
		// what LiveEventsController finds when it reads the schedule.
		if (profile != null) profile(GameData.Instance);
		Skill rifle = ScriptableObject.CreateInstance<Skill>();
		rifle.Id = "ASSAULT_RIFLE";
		// The horde's "rifle 2" requirement is asserted as ASSAULT_RIFLE level 2; this entry gives
		// the "RIFLE" key that skill id.
		GameData.Instance.getSkills().SkillsDictionary["RIFLE"] = rifle;
		Inspector.Add<LeaderboardController>("LeaderboardController");
		var events = Inspector.Add<LiveEventsController>("LiveEventsController");
		// Returns only once the tournament request is complete, so every caller gets a filled
		// schedule.
		SwimJobsTests.Until(() => events.isRequestTournamentsCompleted());
		return events;
	}

	[Fact]
	public void TournamentsOnTheServerBecomeTheHordeAndBossFightEvents()
	{
		LiveEventsController events = Schedule();
		// getEvents(true) holds the one running event, the horde; getEvents(false) holds two, with
		// the boss fight second.
		LiveEvent horde = Assert.Single(events.getEvents(true));
		Assert.Equal(2, events.getEvents(false).Count);
		LiveEvent boss = events.getEvents(false)[1];

		Assert.Equal("HORDE", horde.eventType);
		Assert.Equal(new[] { 1, 2, 3 }, horde.leagueIds);
		Assert.Equal(900, horde.globalLeaderboardId);
		// The path is Config/LiveEvents/, then the upper-cased event type, then the MapConfig
		// value.
		Assert.Equal("Config/LiveEvents/HORDE/HordeMapConfig01", horde.mapConfig);
		// "100 coins" splits into the amount 100 and the coins currency.
		Assert.Equal((100, GameCurrency.COINS), (horde.entranceFeeCost, horde.entranceFeeCurrency));
		// The reward list "500 coins, 20 gems, GoldChest" becomes three rewards in that order, and
		// the chest keeps its name.
		Assert.Equal(new[] { RewardType.REWARD_COINS, RewardType.REWARD_GEMS, RewardType.REWARD_CHEST }, horde.rewards.ConvertAll(r => r.rewardType));
		Assert.Equal("GoldChest", horde.rewards[2].chestName);
		Assert.Equal(new List<int> { 10, 5 }, horde.rankPointsRewards);
		// 1.5 comes from the range [1,5]=1.5, not from [6,99]=2.
		Assert.Equal(1.5f, horde.difficultyDamageMultiplier);
		Assert.Equal((WeaponIds.ASSAULT_RIFLE, 2), (horde.requiredWeaponId, horde.requiredWeaponLevel));
		Assert.False(events.isWeaponRequirementsMet(horde));
		Assert.Equal("BOSSFIGHT", boss.eventType);
		Assert.Equal(1, boss.eventLevel);
		Assert.Equal((5, GameCurrency.GEMS), (boss.entranceFeeCost, boss.entranceFeeCurrency));
		// An empty WeaponRequirement leaves the required level at 0.
		Assert.Equal(0, boss.requiredWeaponLevel);
		// Only the running horde is available; the boss fight has not started.
		Assert.True(events.isLiveEventAvailable("HORDE"));
		Assert.False(events.isLiveEventAvailable("BOSSFIGHT"));
	}

	[Fact]
	public void AnEventsMultiplierReadsTheSameWhereTheDeviceWritesADecimalComma()
	{
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// de-DE writes 1.5 as "1,5", so a parse that follows the current culture would not yield
		// 1.5. The finally block restores the culture for the other tests.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			Assert.Equal(1.5f, Schedule().getEvents(true)[0].difficultyDamageMultiplier);
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void AnEndedEventClearsTheHordeProgressAndWaitsForItsResults()
	{
		// A minute before now, so the saved event has already ended when the controller reads the
		// schedule.
		long ended = Utils.getSystemTimestamp() - 60;
		Schedule(gameData =>
		{
			gameData.setLiveEventEndTimestamp(ended);
			gameData.setLiveEventProgress(0, 3);
			gameData.increaseLiveEventPlayedCount();
			gameData.setLastLiveEventTournamentResult(1, 0, 4, 1234);
		});
		// Progress, played count and end timestamp all return to 0, while the old end time moves
		// to the last tournament's end.
		Assert.Equal(0, GameData.Instance.getLiveEventProgress(0));
		Assert.Equal(0, GameData.Instance.getLiveEventPlayedCount());
		Assert.Equal(0, GameData.Instance.getLiveEventEndTimestamp());
		Assert.Equal(ended, GameData.Instance.getLastTournamentEndTimestamp());
	}

	static LiveEventsEntrancePopupHandler EntrancePopup()
	{
		// Gives TransitionManager the fade image its field expects before the popup is used.
		Inspector.Set(TransitionManager.Instance, "fadeImage", new GameObject("fade").AddComponent<Image>());
		var popup = Inspector.Add<LiveEventsEntrancePopupHandler>("EntranceFeePopup", "Title", new GameObject("title").AddComponent<Text>(),
			"entranceFeeValue", new GameObject("fee").AddComponent<Text>(), "entranceFeeCurrencyIcon", new GameObject("icon").AddComponent<Image>());
		// One step lets the popup's own start-up run before a test sets it up.
		FrameLoop.Step();
		return popup;
	}

	[Theory]
	[InlineData(GameCurrency.COINS)]
	[InlineData(GameCurrency.GEMS)]
	public void TooLittleCurrencyForTheFeeShowsTheNotEnoughPopupAndEntersNothing(GameCurrency currency)
	{
		LiveEventsController events = Schedule();
		LiveEvent horde = events.getEvents(true)[0];
		horde.entranceFeeCurrency = currency;
		// The fee is 30 over the balance in the chosen currency, so the popup has to refuse it.
		horde.entranceFeeCost = (currency == GameCurrency.GEMS ? GameData.Instance.getGems() : GameData.Instance.getCoins()) + 30;
		LiveEventsEntrancePopupHandler popup = EntrancePopup();
		int lack = 0, coins = GameData.Instance.getCoins(), gems = GameData.Instance.getGems();
		// The gems handler negates the shortfall, so a single int shows which event fired: 30 for
		// coins, -30 for gems.
		GameData.Instance.NotEnoughCoins += missing => lack = missing;
		GameData.Instance.NotEnoughGems += missing => lack = -missing;
		popup.Setup(horde);
		popup.startClicked();
		// 120 frames give any transition time to begin. The asserts then find no currency taken,
		// the popup still open, no live event session and no Game scene.
		FrameLoop.Run(120);

		Assert.Equal(currency == GameCurrency.GEMS ? -30 : 30, lack);
		Assert.Equal((coins, gems), (GameData.Instance.getCoins(), GameData.Instance.getGems()));
		Assert.True(popup.gameObject.activeSelf);
		Assert.False(GameData.Instance.isLiveEventSession());
		Assert.NotEqual("Game", SceneManager.GetActiveScene().name);
	}

	static T Part<T>(string name, Transform parent) where T : Component
	{
		// Each part is a RectTransform object from LeaderboardTests.Rect with the component added
		// to it.
		return LeaderboardTests.Rect(name, parent).gameObject.AddComponent<T>();
	}

	// The leaderboard panel as its prefab holds it: the local board made from its own prefab, its rows and reward groups from theirs.
	static LeaderboardHandler Leaderboard()
	{
		LeaderboardPlayerHandler row = LeaderboardTests.Line("PlayerPrefab", null);
		row.emblemImage = Part<Image>("emblem", row.transform);
		row.localUserColor = Color.yellow;
		// The row's parts are parented under the row, so copies of this prefab carry them.
		foreach (Component part in new Component[] { row.Name, row.Time, row.Rank, row.DecreaseIcon.transform, row.IncreaseIcon.transform, row.Background, row.circle, row.textsBoxes })
			part.transform.SetParent(row.transform);
		row.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 60);
		var group = Part<TrophyGroup>("TrophyGroup", null);
		group.gameObject.AddComponent<Image>();
		group.rewardIcon = Part<Image>("icon", group.transform);
		group.firstRewardValue = Part<Text>("first", group.transform);
		group.secondRewardValue = Part<Text>("second", Part<Image>("secondBox", group.transform).transform);
		Part<Image>("icon", group.firstRewardValue.transform);
		Part<Image>("icon", group.secondRewardValue.transform);
		var local = Part<LocalLeaderboardHandler>("LocalLeaderboard", null);
		RectTransform content = LeaderboardTests.Rect("content", local.transform);
		var scroll = Part<ScrollRect>("scroll", local.transform);
		// One icon list serves both the hc and coin fields.
		var icons = new List<LocalLeaderboardHandler.rewardCurrencyIcon> { new LocalLeaderboardHandler.rewardCurrencyIcon() };
		// The local board's animation gets the same content transform that the rows and reward
		// groups go into.
		Inspector.Set(local, "trophyGroup", group.gameObject, "contentPanel", content, "playersContainer", LeaderboardTests.Rect("players", content),
			"hc", icons, "coin", icons, "PlayerPrefab", row.gameObject, "leagueNameText", Part<Text>("league", local.transform),
			"leagueColorBar", Part<Image>("bar", local.transform), "leaguesInfo", new[] { new LocalLeaderboardHandler.LeagueInfo { leagueEmblems = new Sprite[3] } },
			"LeaderboardAnimation", Inspector.Set(local.gameObject.AddComponent<LeaderboardAnimation>(), "ScrollRect", scroll, "ScrollContent", content));
		return Inspector.Add<LeaderboardHandler>("Leaderboards", "LocalLeaderboardPrefab", local.gameObject,
			"LocalLeaderboardParent", new GameObject("localParent"), "PlayerPrefab", row.gameObject, "Throbber", new GameObject("throbber"));
	}

	static List<LeaderboardPlayerHandler> Rows(LeaderboardHandler board)
	{
		// Rows are sorted top down by their local y, the order they appear on screen, rather than
		// in hierarchy order.
		var rows = new List<LeaderboardPlayerHandler>(board.local.playersContainer.GetComponentsInChildren<LeaderboardPlayerHandler>());
		rows.Sort((a, b) => b.transform.localPosition.y.CompareTo(a.transform.localPosition.y));
		return rows;
	}

	[Fact]
	public void LocalLeaderboardShowsTheRowsInOrderWithMarksAgainstTheSavedLayout()
	{
		Schedule();
		// Scores are hundredths of a second and higher ranks first: the player's 12000 shows as
		// 02:00.00, Ace's 9000 as 01:30.00 and Bolt's 8345 as 01:23.45.
		int me = SocialSDK.Instance.AccountID, ace = SwimServer.CreateAccount("Ace"), bolt = SwimServer.CreateAccount("Bolt");
		SwimServer.SetScore(1, ace, 9000);
		SwimServer.SetScore(1, bolt, 8345);
		SwimServer.SetScore(1, me, 12000);
		var layout = new GameData.LeaderboardLayout();
		// The saved layout had Bolt at 0 and the player at 2. Now the player is first and Bolt
		// last, so the player's row marks an increase, Bolt's a decrease, and Ace, at position 1
		// both times, gets neither.
		layout.playersPositions[(uint)bolt] = 0;
		layout.playersPositions[(uint)ace] = 1;
		layout.playersPositions[(uint)me] = 2;
		GameData.Instance.saveLeaderboardLayout(1, layout);
		LeaderboardHandler board = Leaderboard();
		FrameLoop.Step();
		// The tournament indices are set before the board id and before the refresh that requests
		// the rows.
		board.local.SetTournament(0, 0);
		board.SetLocalLeaderboardId(1);
		board.ResfreshLeaderboard();
		// Waits for the server's three rows, then five more frames before their positions and
		// marks are read.
		SwimJobsTests.Until(() => Rows(board).Count == 3);
		FrameLoop.Run(5);

		List<LeaderboardPlayerHandler> rows = Rows(board);
		Assert.Equal(new[] { GameData.Instance.getPlayerName(), "Ace", "Bolt" }, rows.ConvertAll(r => r.Name.text));
		Assert.Equal(new[] { "1", "2", "3" }, rows.ConvertAll(r => r.Rank.text));
		Assert.Equal(new[] { "02:00.00", "01:30.00", "01:23.45" }, rows.ConvertAll(r => r.Time.text));
		Assert.Equal(new[] { true, false, false }, rows.ConvertAll(r => r.IncreaseIcon.activeSelf));
		Assert.Equal(new[] { false, false, true }, rows.ConvertAll(r => r.DecreaseIcon.activeSelf));
		// Only the player's row takes localUserColor.
		Assert.Equal(new[] { Color.yellow, Color.white, Color.white }, rows.ConvertAll(r => r.Background.color));
		TrophyGroup[] groups = board.local.contentPanel.GetComponentsInChildren<TrophyGroup>();
		// The two reward groups follow TournamentRewards' ranges [1,1]=300 coins and [2,3]=20
		// gems; their second values are the rank point ranges 50 and 20.
		Assert.Equal(new[] { "300", "20" }, System.Array.ConvertAll(groups, g => g.firstRewardValue.text));
		Assert.Equal(new[] { "50", "20" }, System.Array.ConvertAll(groups, g => g.secondRewardValue.text));
		// The refresh also saves the new layout, with the player's status as Increase.
		Assert.Equal(LeaderboardStatus.Increase, GameData.Instance.loadLeaderboardLayout(1).playersStatus[(uint)me]);
	}

	// The level of an entered horde event, its time counted for 2.5 s: the event's timer, its leaderboards, the results popup (shown at the end) and the score sender.
	static LiveEventSendLeaderboardScore Level()
	{
		LiveEventsController events = Schedule();
		EntrancePopup();
		// The event is entered through the controller rather than the popup, and the wait lasts
		// until the Game scene is active.
		events.playLiveEvent(events.getEvents(true)[0]);
		SwimJobsTests.Until(() => SceneManager.GetActiveScene().name == "Game");
		// A disabled LevelController gives the level's objects a player without running its
		// updates.
		Inspector.Add<LevelController>("LevelController", "player", new GameObject("Player")).enabled = false;
		var timer = Inspector.Add<LiveEventTimer>("LiveEventTimer", "timerText", new GameObject("time").AddComponent<Text>());
		LeaderboardHandler board = Leaderboard();
		var popup = Inspector.Add<LeaderboardsResultPopup>("LeaderboardsResult", "liveEventTimer", timer, "leaderboardHandler", board,
			"currentScore", new GameObject("score").AddComponent<Text>());
		popup.gameObject.SetActive(false);
		var over = new GameObject("over");
		over.SetActive(false);
		var sender = Inspector.Add<LiveEventSendLeaderboardScore>("SendScore", "liveEventTimer", timer, "leaderboardHandler", board,
			"leaderboardsResultPopup", popup.gameObject, "leaderboardsResultPopupScript", popup, "leaderboardsTournamentOverInfo", over,
			"continueButton", new GameObject("continue").AddComponent<DelayedButton>(), "continueButtonImage", new GameObject("image").AddComponent<Image>(),
			"continueButtonImageTop", new GameObject("top").AddComponent<Image>());
		FrameLoop.Step();
		// 150 timer updates at 60 frames a second make 2.5 s, which the score test reads back as
		// 250 hundredths.
		for (int i = 0; i < 150; i++)
		{
			timer.updateTimer();
			FrameLoop.Step();
		}
		return sender;
	}

	static void SendScore(LiveEventSendLeaderboardScore sender)
	{
		// The popup is shown before sendScore, as it is at the end of a level.
		sender.leaderboardsResultPopup.SetActive(true);
		sender.sendScore();
	}

	[Fact]
	public void AScoreSentWhileSwimIsLostGoesOnceItHasReconnected()
	{
		LiveEventSendLeaderboardScore sender = Level();
		// With no reachability SWIM drops its check-in, and the score is then sent while offline.
		Application.internetReachability = NetworkReachability.NotReachable;
		SwimJobsTests.Until(() => !SocialSDK.Instance.IsCheckedIn);
		SendScore(sender);
		// Twenty seconds of frames with no network: SWIM stays checked out and continue stays off,
		// so the score has not gone out.
		FrameLoop.Run(20 * 60);
		Assert.False(SocialSDK.Instance.IsCheckedIn);
		Assert.False(sender.continueButton.interactable);

		// Once the network is reachable again, SWIM checks back in and the held score goes out,
		// enabling continue. The saved result holds the 2.5 s as 250.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		SwimJobsTests.Until(() => sender.continueButton.interactable, 20 * 60);
		Assert.True(SocialSDK.Instance.IsCheckedIn);
		Assert.Equal(250, GameData.Instance.getLastLiveEventTournamentResult(0).playerScore);
	}

	static GameObject Child(string name, Transform parent)
	{
		return LeaderboardTests.Rect(name, parent).gameObject;
	}

	// An event tile's prefab (kept under an inactive root, as an asset is out of the scene) with the parts its event sets.
	static T Tile<T>(LiveEventsPanelHandler panel, Transform prefabs) where T : LiveEventsTileHandler
	{
		T tile = Part<T>(typeof(T).Name, prefabs);
		Transform t = tile.transform;
		tile.LiveEventsPanelHandlerReference = panel;
		tile.TypeTitleText = Part<Text>("title", t);
		// Three play button texts: a free play, a play for a fee and an event not yet open.
		tile.PlayButtonTexts = new[] { Part<Text>("play", t), Part<Text>("playForFee", t), Part<Text>("notYet", t) };
		tile.PlayButtonEntryFeeText = Part<Text>("fee", t);
		tile.PlayButtonEntryFeeCurrencyImage = Part<Image>("feeIcon", t);
		tile.PlayButtonTimerText = Part<Text>("timer", t);
		tile.PlayButtonBackgroundColorImage = Part<Image>("buttonBack", t);
		tile.PlayButtonTopColorImage = Part<Image>("buttonTop", t);
		tile.PlayButton = Part<DelayedButton>("PlayButton", t).gameObject;
		tile.PlayButton.AddComponent<CanvasGroup>();
		// The DisableableButton gets an empty Images array, so it has no images to change.
		tile.DisablealbeButtonHandler = Inspector.Set(tile.PlayButton.AddComponent<DisableableButton>(), "Images", new Image[0]);
		tile.RequirementIconRootRef = Child("requirementIcon", t);
		tile.RequirementIconImageRef = Part<Image>("icon", t);
		tile.RequirementTextLine1Ref = Part<Text>("requirement1", t);
		tile.RequirementTextLine2Ref = Part<Text>("requirement2", t);
		tile.RequirementsPanelRoot = Child("requirements", t);
		tile.BackgroundRawImageTextureRef = Part<RawImage>("background", t);
		return tile;
	}

	static LiveEventsAllBackgroundsHandler Backgrounds(string name)
	{
		var all = Inspector.Add<LiveEventsAllBackgroundsHandler>(name);
		all.Backgrounds = new LiveEventsBackgroundHandler[2];
		for (int i = 0; i < all.Backgrounds.Length; i++)
		{
			LiveEventsBackgroundHandler background = all.Backgrounds[i] = Part<LiveEventsBackgroundHandler>("background" + i, all.transform);
			background.NoLeaderboardsCameraObject = Part<Camera>("camera", background.transform).gameObject;
			background.EnvironmentSceneRoot = Child("environment", background.transform);
		}
		return all;
	}

	static LiveEventsHordeInfoPanelHandler HordeInfoPanel(Transform prefabs)
	{
		var info = Part<LiveEventsHordeInfoPanelHandler>("HordeInfoPanel", prefabs);
		info.PanelTitleText = Part<Text>("title", info.transform);
		RewardProgressBar bar = info.RewardProgressBarHandler = Part<RewardProgressBar>("rewards", info.transform);
		bar.fillbar = Part<Image>("fill", bar.transform);
		bar.rewardContainers = new List<RewardProgressBar.RewardContainer>();
		// Three containers: when a test leaves the horde with two rewards, the third container
		// shows as hidden.
		for (int i = 0; i < 3; i++)
		{
			Transform reward = Child("reward" + i, bar.transform).transform;
			bar.rewardContainers.Add(new RewardProgressBar.RewardContainer { rewardContainer = reward.gameObject, rewardBG = Part<Image>("bg", reward),
				rewardIcon = Part<Image>("icon", reward), rewardAmount = Part<Text>("amount", reward), archievedParticle = Child("particle", reward),
				checkmark = Child("check", reward), ShowRankPoints = true, RankPointsTextRef = Part<Text>("points", reward) });
		}
		return info;
	}

	// The menu's live events panel (the weapons' specs at hand for the requirements), opened.
	static LiveEventsPanelHandler Panel()
	{
		Skill rifle = GameData.Instance.getSkills().SkillsDictionary["RIFLE"];
		// Links ASSAULT_RIFLE to the rifle skill that Schedule registered, for the tiles' weapon
		// requirement.
		Inspector.Add<WeaponConfig>("Weapons", "specs", new[] { new WeaponSpecs { id = WeaponIds.ASSAULT_RIFLE, WeaponUpgradeSkills = new[] { rifle } } });
		var panel = Inspector.Add<LiveEventsPanelHandler>("LiveEventsPanel");
		// The panel stays inactive while its fields are filled and is activated at the end, so its
		// start-up sees all of them.
		panel.gameObject.SetActive(false);
		panel.tileContainer = Child("tiles", panel.transform);
		GameObject prefabs = Child("Prefabs", null);
		prefabs.SetActive(false);
		panel.hordeTilePrefab = Tile<LiveEventsHordeTileHandler>(panel, prefabs.transform);
		panel.bossFightTilePrefab = Tile<LiveEventsBossFightTileHandler>(panel, prefabs.transform);
		var next = Tile<LiveEventsNextEventTileHandler>(panel, prefabs.transform);
		next.StartsInText = Part<Text>("startsIn", next.transform);
		next.InfoText = Part<Text>("info", next.transform);
		panel.nextEventTilePrefab = next;
		panel.MainCanvas = Inspector.Add<Canvas>("Canvas");
		panel.hordeTilePrefab.InfoPanel = HordeInfoPanel(prefabs.transform);
		panel.tournamentResultTilePrefab = Play.Scenes.Add<TournamentResultTileHandler>(Child("ResultTile", prefabs.transform));
		panel.tournamentResultTilePrefab.leaguesInfo = new TournamentResultTileHandler.LeagueInfo[5];
		// Each of the five league entries is written in place in the array and gets three emblem
		// slots.
		for (int i = 0; i < 5; i++) panel.tournamentResultTilePrefab.leaguesInfo[i].leagueEmblems = new Sprite[3];
		panel.LiveEventHordeEnemiesForLevelPrefabPath = new[] { "LiveEvents/Horde1", "LiveEvents/Horde2" };
		panel.EntranceFeePopup = EntrancePopup();
		panel.LoadingImage = Child("loading", panel.transform);
		panel.WaitingForRewardsPanel = Child("waiting", panel.transform);
		panel.HordeBackgroundsHandler = Backgrounds("HordeBackgrounds");
		panel.BossFightsBackgroundsHandler = Backgrounds("BossFightBackgrounds");
		// Neither event kind has environment prefabs; both fields share one empty array.
		panel.LiveEventHordeEnvironments = panel.LiveEventBossFightEnvironments = new LiveEventHordeEnvironmentPrefabConfig[0];
		panel.LiveEventBossFightEnemiesForLevelPrefabPath = new[] { "LiveEvents/Boss1", "LiveEvents/Boss2" };
		panel.CoinsCurrencySprite = Resources.Load<Sprite>("UI/Coins");
		panel.gameObject.SetActive(true);
		return panel;
	}

	[Fact]
	public void AfterAnEventEndedThePanelWaitsForItsResultAndThenShowsTheResultTile()
	{
		Schedule(gameData =>
		{
			gameData.setLiveEventEndTimestamp(Utils.getSystemTimestamp() - 60);
			gameData.setLastLiveEventTournamentResult(1, 0, 1, 8345);
		});
		// The end message for tournament 1, league 1, with score 8345, is sent before the panel
		// exists.
		SwimServer.SendMessage(SocialSDK.Instance.AccountID, "control:tournament-end", "{\"tid\":1,\"n\":\"Horde\",\"lid\":1,\"sv\":8345,\"bp\":1,\"tcfg\":{\"eventLevel\":1,\"eventType\":\"HORDE\"}}");
		LiveEventsPanelHandler panel = Panel();
		FrameLoop.Step();
		// Until SWIM's message is read, the panel shows its waiting panel and no tiles.
		Assert.True(panel.WaitingForRewardsPanel.activeSelf);
		Assert.Equal(0, panel.tileContainer.transform.childCount);
		Inspector.Add<Deeplink>("Deeplink"); // SWIM reads its messages once the deep links can take them
		SwimJobsTests.Until(() => panel.tileContainer.transform.childCount == 2);
		FrameLoop.Step();

		Assert.False(panel.WaitingForRewardsPanel.activeSelf);
		Assert.Null(panel.tileContainer.GetComponentInChildren<LiveEventsHordeTileHandler>());
		var result = panel.tileContainer.GetComponentInChildren<TournamentResultTileHandler>();
		// Place 2 falls in the range [2,3]=20 gems, hence "+20", and 8345 reads as 01:23.45.
		Assert.Equal(("HORDE - LEVEL 1", "2", "01:23.45", "+20"), (result.titleText.text, result.playerTournamentPositionText.text, result.playerBestTimeText.text, result.currencyRewardAmountText.text));
		// Once the result is shown, the last tournament's end reads -1.
		Assert.Equal(-1, GameData.Instance.getLastTournamentEndTimestamp());
	}

	[Fact]
	public void TheLevelShowsTheEventsTopPlayersWithTheirTimes()
	{
		LiveEventsController events = Schedule();
		// The horde becomes the current session before the top players list starts.
		GameData.Instance.setHordeSession(events.getEvents(true)[0]);
		int board = 0;
		// Joining tournament 1 returns the league board's id, and the scores are then posted to
		// that board.
		LeaderboardController.Instance.JoinTournament(1, 1, (ok, id) => board = id);
		SwimJobsTests.Until(() => board > 0);
		SwimServer.SetScore((uint)board, SwimServer.CreateAccount("Commander Ace"), 9000);
		SwimServer.SetScore((uint)board, SocialSDK.Instance.AccountID, 8345);
		var rows = new GameObject[3];
		for (int i = 0; i < rows.Length; i++)
			rows[i] = Inspector.Add<LiveEventTopPlayerObject>("top" + i, "Name", new GameObject("name").AddComponent<Text>(), "Points", new GameObject("points").AddComponent<Text>()).gameObject;
		Inspector.Add<LiveEventTopPlayers>("TopPlayers", "topPlayersObjects", rows);
		FrameLoop.Step();
		SwimJobsTests.Until(() => rows[0].activeSelf);
		FrameLoop.Step();

		var shown = System.Array.ConvertAll(rows, r => r.GetComponent<LiveEventTopPlayerObject>());
		// Two scores fill two of the three rows; the third stays hidden.
		Assert.Equal(new[] { true, true, false }, System.Array.ConvertAll(rows, r => r.activeSelf));
		// "Commander Ace" is cut to its first eight characters, and 9000 reads as 01:30.00.
		Assert.Equal(("Commande", "01:30.00"), (shown[0].Name.text, shown[0].Points.text));
		Assert.Equal("01:23.45", shown[1].Points.text);
		// The player's own name shows in white here.
		Assert.Equal(Color.white, shown[1].Name.color);
	}

	static LeaderboardHeaderHandler Header(string name)
	{
		return Inspector.Add<LeaderboardHeaderHandler>(name, "background", new GameObject("background").AddComponent<Image>(), "inActiveEffect", new GameObject("inactive"));
	}

	[Fact]
	public void TheGlobalLeaderboardListsItsTopPlayersAndThePlayersOwnRow()
	{
		Schedule();
		SwimServer.SetScore(900, SwimServer.CreateAccount("Ace"), 9000);
		SwimServer.SetScore(900, SocialSDK.Instance.AccountID, 12000);
		LeaderboardHandler board = Leaderboard();
		LeaderboardPlayerHandler mine = LeaderboardTests.Line("mine", null);
		mine.gameObject.SetActive(false);
		Inspector.Set(board, "LocalHeader", Header("local"), "GlobalHeader", Header("global"), "Global", new GameObject("Global"),
			"GlobalPlayerPanel", new GameObject("GlobalPlayers"), "GlobalPlayingPlayer", mine, "active", Color.green, "deactive", Color.gray);
		FrameLoop.Step();
		board.SetGlobalLeaderboardId(900);
		// false switches to the global board. The wait is on the player's own row, which appears
		// once the global scores arrive.
		board.ChangeHeaderToLocal(false);
		SwimJobsTests.Until(() => mine.gameObject.activeSelf);

		var rows = board.GlobalPlayerPanel.GetComponentsInChildren<LeaderboardPlayerHandler>();
		// Highest score first: the player's 12000 comes before Ace's 9000.
		Assert.Equal(new[] { GameData.Instance.getPlayerName(), "Ace" }, System.Array.ConvertAll(rows, r => r.Name.text));
		Assert.Equal(new[] { "02:00.00", "01:30.00" }, System.Array.ConvertAll(rows, r => r.Time.text));
		Assert.Equal((GameData.Instance.getPlayerName(), "1"), (mine.Name.text, mine.Rank.text));
		Assert.False(board.local.gameObject.activeSelf);
		Assert.True(board.Global.activeSelf);
		// The local header, now unchosen, greys and shows its inactive effect.
		Assert.Equal((Color.gray, true), (board.LocalHeader.background.color, board.LocalHeader.inActiveEffect.activeSelf));
		Assert.Equal((Color.green, false), (board.GlobalHeader.background.color, board.GlobalHeader.inActiveEffect.activeSelf));
	}

	// The menu's live events button: the time left of the event, and a mark while a tournament's result waits (one of no tournament is dropped).
	[Theory]
	[InlineData(1, true)]
	[InlineData(0, false)]
	public void TheMenusEventTimerShowsTheTimeLeftAndMarksAWaitingResult(int tournamentId, bool marked)
	{
		// The message goes into the profile before the controllers start, so the button finds it
		// in its first frames.
		Schedule(gameData => gameData.AddTournamentEndMessage(new SWIMManager.TournamentEndMessage
			{ tid = tournamentId, bp = 1, sv = 8345, tcfg = new SWIMManager.TournamentCustomConfig { eventLevel = 1, eventType = "HORDE" } }));
		var timerRoot = new GameObject("timer");
		timerRoot.SetActive(false);
		var timer = Inspector.Add<LiveEventsTimerHandler>("LiveEventsTimer", "TimerRoot", timerRoot, "TimerText", new GameObject("time").AddComponent<Text>(),
			"NotificationRoot", new GameObject("notification"), "NotificationText", new GameObject("mark").AddComponent<Text>(), "HideInsideThisMenuPanels", new MenuPanel[0]);
		// Two frames let the handler fill its text and show its root.
		FrameLoop.Run(2);

		Assert.True(timerRoot.activeSelf);
		// The running tournament has seven days left, read as 7d 0h 0m or, a moment later, 6d 23h
		// 59m.
		Assert.Matches(@"^(7d 0h 0m|6d 23h 59m)$", timer.TimerText.text);
		Assert.Equal(marked, timer.NotificationRoot.activeSelf);
		Assert.Equal(marked ? "!" : "", timer.NotificationText.text);
		// The profile keeps the message only in the marked case.
		Assert.Equal(marked ? 1 : 0, GameData.Instance.GetTournamentEndMessages().Count);
	}

	[Fact]
	public void TheHordeTilesInfoShowsItsRewardsAndTheOnesWon()
	{
		// Progress 1 on event 0 counts the first reward as won.
		LiveEventsController events = Schedule(gameData => gameData.setLiveEventProgress(0, 1));
		// The chest reward is removed, leaving coins and gems.
		events.getEvents(true)[0].rewards.RemoveAt(2);
		Play.Scenes.Add<AudioManager>();
		Play.Scenes.Add<SoundConfig>();
		LiveEventsPanelHandler panel = Panel();
		SwimJobsTests.Until(() => panel.tileContainer.transform.childCount == 2);
		panel.tileContainer.GetComponentInChildren<LiveEventsHordeTileHandler>().ClickInfo();
		FrameLoop.Step();

		var info = (LiveEventsHordeInfoPanelHandler)panel.CurrentInfoPanel;
		// The info panel is created under the main canvas.
		Assert.Same(panel.MainCanvas.transform, info.transform.parent);
		Assert.Equal("EVENT INFO", info.PanelTitleText.text);
		List<RewardProgressBar.RewardContainer> rewards = info.RewardProgressBarHandler.rewardContainers;
		Assert.Equal(new[] { true, true, false }, rewards.ConvertAll(r => r.rewardContainer.activeSelf));
		// x500 and x20 are the EventRewards amounts, and the rank point lines come from
		// RankPointsRewards [10, 5].
		Assert.Equal(new[] { "x500", "x20" }, rewards.GetRange(0, 2).ConvertAll(r => r.rewardAmount.text));
		Assert.Equal(new[] { "+10 RANK POINTS", "+5 RANK POINTS" }, rewards.GetRange(0, 2).ConvertAll(r => r.RankPointsTextRef.text));
		// Only the first reward is checked, matching progress 1.
		Assert.Equal(new[] { true, false }, rewards.GetRange(0, 2).ConvertAll(r => r.checkmark.activeSelf));
		info.ClosePanel();
		FrameLoop.Step();
		// After a close and one frame, the panel holds no current info panel.
		Assert.Null(panel.CurrentInfoPanel);
	}
}

