using System.Linq;
using Game.Tests;
using Play;
using Swim.Social;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The live events from the start, on the shipped data: the SWIM stand-in's horde (running) and boss fight (next), the horde's level
// and its leaderboards, and the tournament's result.
public class LiveEventStartTests
{
	/// <summary>Taps the named button that the screen shows (under the object, if one is given), as a finger does.</summary>
	static void Press(string name, Component under = null)
	{
		// FindObjectsOfTypeAll also returns inactive objects and prefab assets, so only buttons
		// active in the hierarchy are tapped.
		Button[] buttons = under == null ? Resources.FindObjectsOfTypeAll<Button>() : under.GetComponentsInChildren<Button>();
		buttons.First(b => b.name == name && b.gameObject.activeInHierarchy).OnPointerClick(null);
		FrameLoop.Run(10);
	}

	/// <summary>The menu's live events panel, opened from the navigation bar, with its tiles.</summary>
	static LiveEventsPanelHandler Panel(int tiles = 2)
	{
		Press("LiveEventsButton");
		var panel = Object.FindObjectOfType<LiveEventsPanelHandler>();
		// The wait covers the tiles being built; 30 more frames let them fill in.
		PlayTests.Until(() => panel.tileContainer.transform.childCount == tiles);
		FrameLoop.Run(30);
		return panel;
	}

	static T Tile<T>(LiveEventsPanelHandler panel) where T : Component
	{
		return panel.tileContainer.GetComponentInChildren<T>();
	}

	/// <summary>The horde's play button, then the entrance popup's start.</summary>
	static void EnterTheHorde(LiveEventsPanelHandler panel)
	{
		Press("PlayButton", Tile<LiveEventsHordeTileHandler>(panel));
		Press("EntranceStartButton");
	}

	/// <summary>The horde's level, entered from the menu with the gems for its fee.</summary>
	static void PlayTheHorde()
	{
		PlayTests.Menu();
		Scenes.Type("addGems 10");
		EnterTheHorde(Panel());
		// The wait lasts up to 900 frames, 15 s at 60 per second, for the scene and its level.
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
	}

	/// <summary>The player falls: the level ends with its live event results.</summary>
	static LiveEventSendLeaderboardScore Fall()
	{
		HealthHandler health = LevelController.Instance.player.GetComponent<HealthHandler>();
		// The hit deals twice the max health, so one hit is always fatal.
		health.getHit(Vector3.zero, health.getMaxHealth() * 2, DamageType.TYPE_DEFAULT, null, true, "Grenade");
		LiveEventSendLeaderboardScore results = LevelController.Instance.liveEventResults;
		PlayTests.Until(() => results.continueButton.interactable, 900);
		return results;
	}

	[Fact]
	public void TheMenuShowsTheHordeWithItsFeeTimerAndRewardsAndTheNextEvent()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			LiveEventsPanelHandler panel = Panel();
			var horde = Tile<LiveEventsHordeTileHandler>(panel);
			var next = Tile<LiveEventsNextEventTileHandler>(panel);
			Assert.Equal("HORDE - LEVEL 1", horde.TypeTitleText.text);
			// The fee is 10 gems, the amount PlayTheHorde adds.
			Assert.Equal("PLAY 10", horde.PlayButtonEntryFeeText.text);
			Assert.Same(panel.GemsCurrencySprite, horde.PlayButtonEntryFeeCurrencyImage.sprite);
			// The regex takes either reading, in case a second passes since the start.
			Assert.Matches(@"^Ends in (7d 00h 00m 00s|6d 23h 59m \d\ds)$", horde.PlayButtonTimerText.text);
			Assert.Equal("NEXT EVENT", next.TypeTitleText.text);
			Assert.Matches(@"^<color=orange>Boss fight starts in</color> (7d 0h|6d 23h)$", next.StartsInText.text);

			Press("InfoButton", horde);
			var rewards = ((LiveEventsHordeInfoPanelHandler)panel.CurrentInfoPanel).RewardProgressBarHandler.rewardContainers;
			Assert.Equal(new[] { "x100", "x5", "x1" }, rewards.Select(r => r.rewardAmount.text));
			Assert.Equal(new[] { "+5 RANK POINTS", "+10 RANK POINTS", "+15 RANK POINTS" }, rewards.Select(r => r.RankPointsTextRef.text));
			Assert.Equal(new[] { "COMMON 80%", "RARE 20%" }, panel.CurrentInfoPanel.TokensContainer.GetComponentsInChildren<LiveEventTokenHandler>().Select(t => t.RarityText.text + " " + t.AmountText.text)); // its chest's cards
			var button = GameObject.Find("LiveEventsButton").GetComponent<LiveEventsTimerHandler>();
			// The button's timer hides while the panel that shows the time is open.
			Assert.False(button.TimerRoot.activeSelf); // not beside the panel that shows the time
			Press("PlayButton", panel.transform.root.Find("NavigationBar"));
			PlayTests.Until(() => button.TimerText.text != "");
			Assert.Matches(@"^(7d 0h 0m|6d 23h 59m)$", button.TimerText.text); // the horde's time left, on the navigation bar
		});
	}

	[Fact]
	public void WithoutEnoughGemsTheHordeIsRefusedAndWithThemItsFeeIsTakenAndItsLevelPlayed()
	{
		PlayTests.Fresh(() =>
		{
			PlayTests.Menu();
			LiveEventsPanelHandler panel = Panel();
			EnterTheHorde(panel);
			FrameLoop.Run(60);
			// A refused entry keeps its fee: gems stay at 0 and the menu remains.
			Assert.Equal(0, GameData.Instance.getGems());
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			Assert.True(panel.EntranceFeePopup.gameObject.activeSelf);

			// 25 gems less the fee of 10 leave 15.
			Scenes.Type("addGems 25");
			FrameLoop.Run(2);
			Press("EntranceStartButton");
			PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
			Assert.Equal(15, GameData.Instance.getGems());
			Assert.Same(GameData.Instance.hordeMission, GameData.Instance.GetCurrentMission());
			Assert.True(GameData.Instance.isHordeSession());
		});
	}

	[Fact]
	public void AtTheHordesEndItsRewardsReachedArePaidOnceAndItsTimeReachesTheLeaderboardsWhosePopupShowsThePlayersPlaceAmongOthers()
	{
		PlayTests.Fresh(() =>
		{
			PlayTheHorde();
			SwimServer.SetScore(1, SwimServer.CreateAccount("Ace"), 90000);
			SwimServer.SetScore(1, SwimServer.CreateAccount("Bolt"), 10);
			Scenes.Type("god"); // the horde's enemies may not end it first: the player survives its first stage, then falls
			Objective first = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
			// The wait allows up to 32 s of frames for the first stage.
			PlayTests.Until(() => first.IsObjectiveCompleted, 32 * 60);
			Scenes.Type("god");
			FrameLoop.Run(2);
			LiveEventSendLeaderboardScore results = Fall();
			FrameLoop.Run(10);

			var rows = results.leaderboardHandler.local.playersContainer.GetComponentsInChildren<LeaderboardPlayerHandler>();
			Assert.True(results.leaderboardsResultPopup.activeSelf);
			// The horde ranks longer times first: Ace's 90000 (15:00.00) leads, and Bolt's 10
			// (00:00.10) trails.
			Assert.Equal(new[] { "1 Ace", "2 " + GameData.Instance.getPlayerName(), "3 Bolt" }, rows.Select(r => r.Rank.text + " " + r.Name.text));
			Assert.Equal(results.leaderboardsResultPopupScript.currentScore.text, rows[1].Time.text);
			PlayerRecord global = null;
			LeaderboardController.Instance.getPlayerScore(900, (ok, record) => global = record);
			FrameLoop.Run(2);
			// The global board 900 keeps the time as whole hundredths of a second.
			Assert.Equal((int)(results.liveEventTimer.getTime() * 100), global.Score);
			Assert.Equal(1, GameData.Instance.getLiveEventProgress(0));
			Assert.True(GameData.Instance.isLiveEventFinished(0));
			// The first stage pays 100 coins and 5 points. The entry's 10 gems were all spent on
			// the fee.
			Assert.Equal((100, 0, 5), (GameData.Instance.getCoins(), GameData.Instance.getGems(), GameData.Instance.getPlayerRankPoints())); // its first stage's reward

			results.continueButton.OnPointerClick(null);
			PlayTests.Until(() => Object.FindObjectOfType<LiveEventsPanelHandler>() != null, 900);
			Scenes.Type("addGems 10"); // the horde again, with the league's best beside its level
			EnterTheHorde(Panel());
			PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
			var board = Object.FindObjectOfType<LiveEventTopPlayers>();
			PlayTests.Until(() => board.GetComponentsInChildren<LiveEventTopPlayerObject>().Length == 3);
			string[] top = board.GetComponentsInChildren<LiveEventTopPlayerObject>().Select(p => p.Name.text + " " + p.Points.text).ToArray();
			Assert.Equal(("Ace 15:00.00", "Bolt 00:00.10"), (top[0], top[2]));
			// The board shows the player's name cut to 8 characters.
			Assert.StartsWith(new string(GameData.Instance.getPlayerName().Take(8).ToArray()) + " 00:", top[1]); // the player's first time

			Scenes.Type("god 1"); // the three stages: the first's reward is not paid again
			results = LevelController.Instance.liveEventResults;
			PlayTests.Until(() => results.continueButton.interactable, 100 * 60);
			// All three stages give 5 + 10 + 15 = 30 points and the second stage's 5 gems, but the
			// first stage's 100 coins only once.
			Assert.Equal((3, 100, 5, 30), (GameData.Instance.getLiveEventProgress(0), GameData.Instance.getCoins(), GameData.Instance.getGems(), GameData.Instance.getPlayerRankPoints()));
			results.continueButton.OnPointerClick(null);
			ChestOpeningPanelHandler chest = LevelController.Instance.resultsScreen.chestOpeningPanel;
			PlayTests.Until(() => chest.gameObject.activeSelf);
			Assert.Equal("COMMON_CHEST", chest.ChestsConfigs[0].ChestName);
		});
	}

	/// <summary>The boss fight entered from its tile for its fee: the player, beyond harm with a strong gun, waits the seconds given and then
	/// fires at what comes until the fight is won; or, with no seconds given, falls at once.</summary>
	static LiveEventSendLeaderboardScore FightTheBoss(int wait = -1)
	{
		Scenes.Type("addCoins 100");
		Press("PlayButton", Tile<LiveEventsBossFightTileHandler>(Panel()));
		Press("EntranceStartButton");
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
		if (wait < 0) return Fall();
		Scenes.Type("god 1");
		Scenes.Type("dmg 3000");
		// The wait converts seconds to frames at 60 per second, plus two.
		FrameLoop.Run(wait * 60 + 2);
		GameObject.Find("AttackButton").GetComponent<AttackButton>().OnPointerDown(null);
		PlayTests.Until(() => Object.FindObjectOfType<BossEnemyHandler>() != null, 240 * 60);
		Assert.False(Object.FindObjectOfType<BossEnemyHandler>().GetComponentInChildren<ParticleSystem>().emission.enabled); // its aura, quiet in a live event's fight
		LiveEventSendLeaderboardScore results = LevelController.Instance.liveEventResults;
		PlayTests.Until(() => results.continueButton.interactable, 240 * 60);
		return results;
	}

	/// <summary>The league's rows of the results' leaderboard once the player's row has moved to its place: each rank, name and time.</summary>
	static string[] Rows(LiveEventSendLeaderboardScore results)
	{
		FrameLoop.Run(600);
		// 600 frames let the player's row move, and the text sort puts rank 1 first.
		return results.leaderboardHandler.local.playersContainer.GetComponentsInChildren<LeaderboardPlayerHandler>().Select(r => r.Rank.text + " " + r.Name.text + " " + r.Time.text).OrderBy(r => r).ToArray();
	}

	[Fact]
	public void TheRunningBossFightPaysEachOfItsRewardsOnceAndItsFasterWinRanksFirstAndIsPaidAtTheTournamentsEnd()
	{
		Assert.Equal(PlayTests.SignatureCheck, PlayTests.Exceptions(PlayTests.Fresh(() =>
		{
			SwimServer.SetScore(900, SwimServer.CreateAccount("Cole"), 9000); // the horde's global board holds a score
			// 604800 s is a week: the boss fight runs this week and the horde follows.
			SwimServer.AddTournament(2, "BossFight", SwimServer.Now - 600, SwimServer.Now + 604800, 1, 2, 3); // the server's week: the boss fight runs, the horde comes next
			SwimServer.AddTournament(1, "Horde", SwimServer.Now + 604800, SwimServer.Now + 1209600, 1, 2, 3);
			// The boss fight ranks shorter times first: Ace's 7000 (01:10.00) leads Bolt's 60000
			// (10:00.00).
			SwimServer.SetScore(902, SwimServer.CreateAccount("Ace"), 7000); // the boss fight's first league, after the global boards 900 and 901: 01:10.00 and 10:00.00
			SwimServer.SetScore(902, SwimServer.CreateAccount("Bolt"), 60000);
			PlayTests.Menu();
			string me = GameData.Instance.getPlayerName();
			LiveEventSendLeaderboardScore results = FightTheBoss(20); // the guards twice, then the boss
			Assert.Equal((3, "BossFightMission"), (GameData.Instance.getLiveEventProgress(0), GameData.Instance.GetCurrentMission().name));
			Assert.Equal((200, 10, 45), (GameData.Instance.getCoins(), GameData.Instance.getGems(), GameData.Instance.getPlayerRankPoints()));
			string slow = results.leaderboardsResultPopupScript.currentScore.text;
			Assert.Equal(new[] { "1 Ace 01:10.00", "2 " + me + " " + slow, "3 Bolt 10:00.00" }, Rows(results));
			results.continueButton.OnPointerClick(null);
			ChestOpeningPanelHandler chest = LevelController.Instance.resultsScreen.chestOpeningPanel;
			PlayTests.Until(() => chest.gameObject.activeSelf);
			Assert.Equal("RARE_CHEST", chest.ChestsConfigs[0].ChestName);
			CampaignJobsTests.Open(chest);
			PlayTests.Until(() => Object.FindObjectOfType<LiveEventsPanelHandler>() != null, 900);
			Assert.Equal(500, GameData.Instance.getCoins()); // the chest's coins

			results = FightTheBoss(0);
			PlayerRecord global = null;
			LeaderboardController.Instance.getPlayerScore(901, (ok, record) => global = record);
			FrameLoop.Run(2);
			Assert.Equal((int)(results.liveEventTimer.getTime() * 100), global.Score);
			string fast = results.leaderboardsResultPopupScript.currentScore.text;
			// Both times share the mm:ss.cc form, so an ordinal compare orders them as times.
			Assert.True(string.CompareOrdinal(fast, slow) < 0);
			Assert.Equal(new[] { "1 " + me + " " + fast, "2 Ace 01:10.00", "3 Bolt 10:00.00" }, Rows(results));
			// The second win pays nothing more: the stage rewards go out once.
			Assert.Equal((500, 10, 45), (GameData.Instance.getCoins(), GameData.Instance.getGems(), GameData.Instance.getPlayerRankPoints()));
			results.continueButton.OnPointerClick(null);
			PlayTests.Until(() => Object.FindObjectOfType<LiveEventsPanelHandler>() != null, 900);

			results = FightTheBoss(); // lost at once: the boss alive, its short time is no kill's
			Assert.Equal(new[] { "1 " + me + " " + fast, "2 Ace 01:10.00", "3 Bolt 10:00.00" }, Rows(results));
			results.continueButton.OnPointerClick(null);
			PlayTests.Until(() => Object.FindObjectOfType<LiveEventsPanelHandler>() != null, 900);

			SwimServer.EndTournament(2);
			// A pause and resume make the game read SWIM's messages.
			FrameLoop.Pause(true); // the player comes back to the game, which reads SWIM's messages
			FrameLoop.Pause(false);
			PlayTests.Until(() => GameData.Instance.GetTournamentEndMessages().Count == 1);
			Press("PlayButton", Object.FindObjectOfType<LiveEventsPanelHandler>().transform.root.Find("NavigationBar"));
			var result = Tile<TournamentResultTileHandler>(Panel());
			Assert.Equal(("1", fast), (result.playerTournamentPositionText.text, result.playerBestTimeText.text));
			Press("ClaimButton", result);
			// 500 + 300 coins gives 800.
			Assert.Equal((800, 1, 25), (GameData.Instance.getCoins(), GameData.Instance.getPlayerRankLevel(), GameData.Instance.getPlayerRankPoints())); // the first place's 300 coins and 30 points: a rank up
		})));
	}

	/// <summary>The game started, and once checked in to SWIM, the horde's tournament ended (SWIM's message) with the player second; in the menu.</summary>
	static void StartAfterTheHordesEnd()
	{
		Scenes.Start();
		PlayTests.Until(() => SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn);
		SwimServer.SendMessage(SocialSDK.Instance.AccountID, "control:tournament-end", "{\"tid\":1,\"n\":\"Horde\",\"lid\":1,\"sv\":605,\"bp\":1,\"tcfg\":{\"eventLevel\":1,\"eventType\":\"HORDE\"}}");
		PlayTests.Until(() => Deeplink.Instance != null);
		FrameLoop.Run(60);
	}

	[Fact]
	public void TheTournamentsEndShowsTheResultTileWhoseClaimAddsTheRewardAndRankPointsOnce()
	{
		PlayTests.Fresh(() =>
		{
			Scenes.Type("skiptut");
			StartAfterTheHordesEnd();
			GameObject badge = GameObject.Find("LiveEventsButton").GetComponent<LiveEventsTimerHandler>().NotificationRoot;
			Assert.True(badge.activeSelf); // the result to claim, on the navigation bar
			LiveEventsPanelHandler panel = Panel();
			var result = Tile<TournamentResultTileHandler>(panel);
			// sv 605 shows as 00:06.05.
			Assert.Equal(("2", "00:06.05", "+20", "+20"), (result.playerTournamentPositionText.text, result.playerBestTimeText.text, result.currencyRewardAmountText.text, result.rankPointsAmountText.text));
			Assert.Equal("PROMOTED TO THE SILVER LEAGUE", result.leagueInfoText.text);

			Button claim = result.claimButton.GetComponent<Button>();
			claim.OnPointerClick(null);
			// A second click pays nothing more: the totals stay at 20.
			claim.OnPointerClick(null);
			FrameLoop.Run(60);
			Assert.Equal((20, 20), (GameData.Instance.getGems(), GameData.Instance.getPlayerRankPoints()));
			Assert.Equal("20 / 50", panel.rankPointsHandler.rankPointsAmountText.text);
			Press("PlayButton", panel.transform.root.Find("NavigationBar"));
			Assert.False(badge.activeSelf);
			Panel();
			Assert.Null(Tile<TournamentResultTileHandler>(panel));
			Assert.Equal((20, 20), (GameData.Instance.getGems(), GameData.Instance.getPlayerRankPoints()));
		});
	}

	[Fact]
	public void TheHordesResultsPopupShowsItsLeagueAloneAndItsTileSwitchesBetweenTheLeagueAndTheGlobalBoardByTheirHeaders()
	{
		PlayTests.Fresh(() =>
		{
			PlayTheHorde();
			LiveEventSendLeaderboardScore results = Fall();
			FrameLoop.Run(10);
			Assert.Empty(results.leaderboardsResultPopup.GetComponentsInChildren<LeaderboardHeaderHandler>(true)); // no tabs: the league's rows, once
			Assert.Equal(new[] { GameData.Instance.getPlayerName() }, results.leaderboardHandler.GetComponentsInChildren<LeaderboardPlayerHandler>(true).Select(r => r.Name.text));

			Press("LiveEventContinueButton"); // the horde's tile in the menu shows its boards: the local tab, after the global one, lists the league's rows alone
			PlayTests.Until(() => Object.FindObjectOfType<LiveEventsPanelHandler>() != null, 900);
			LeaderboardHandler boards = Tile<LiveEventsHordeTileHandler>(Panel()).GetComponentInChildren<LeaderboardHandler>();
			Assert.True(boards.local.gameObject.activeSelf && !boards.Global.activeSelf && !boards.LocalHeader.inActiveEffect.activeSelf);
			Press("GlobalHeader", boards);
			Assert.True(!boards.local.gameObject.activeSelf && boards.Global.activeSelf && boards.LocalHeader.inActiveEffect.activeSelf);
			Assert.Equal(boards.active, boards.GlobalHeader.background.color);
			PlayTests.Until(() => boards.GlobalPlayerPanel.GetComponentsInChildren<LeaderboardPlayerHandler>().Length == 1);
			Press("LocalHeader", boards);
			Assert.True(boards.local.gameObject.activeSelf && !boards.Global.activeSelf && boards.GlobalHeader.inActiveEffect.activeSelf);
			Assert.Equal(new[] { GameData.Instance.getPlayerName() }, boards.GetComponentsInChildren<LeaderboardPlayerHandler>().Select(r => r.Name.text));
		});
	}

	[Fact]
	public void RankPointsOfAClaimedResultRankThePlayerUpWithTheRanksRewardAndTheConsolesRankupGivesTheNext()
	{
		PlayTests.Fresh(() =>
		{
			Scenes.Type("skiptut");
			Scenes.Type("addRp 30");
			StartAfterTheHordesEnd();
			Press("ClaimButton", Tile<TournamentResultTileHandler>(Panel()));
			PlayTests.OpenTheReward(); // the rank icon's animation ends in the rank up panel
			// The 30 points added plus the claim's points reach the rank up.
			Assert.Equal((1, 200), (GameData.Instance.getPlayerRankLevel(), GameData.Instance.getCoins()));

			int gems = GameData.Instance.getGems();
			Scenes.Type("rankup 2");
			PlayTests.OpenTheReward();
			Assert.Equal((2, gems + 20), (GameData.Instance.getPlayerRankLevel(), GameData.Instance.getGems()));
			Assert.Equal(2, GameData.Instance.getPlayerRankRewardGiven());
		});
	}
}
