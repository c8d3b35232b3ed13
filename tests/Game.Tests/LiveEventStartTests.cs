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
		Button[] buttons = under == null ? Resources.FindObjectsOfTypeAll<Button>() : under.GetComponentsInChildren<Button>();
		buttons.First(b => b.name == name && b.gameObject.activeInHierarchy).OnPointerClick(null);
		FrameLoop.Run(10);
	}

	/// <summary>The menu's live events panel, opened from the navigation bar, with its tiles.</summary>
	static LiveEventsPanelHandler Panel(int tiles = 2)
	{
		Press("LiveEventsButton");
		var panel = Object.FindObjectOfType<LiveEventsPanelHandler>();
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
		PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
	}

	/// <summary>The player falls: the level ends with its live event results.</summary>
	static LiveEventSendLeaderboardScore Fall()
	{
		HealthHandler health = LevelController.Instance.player.GetComponent<HealthHandler>();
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
			Assert.Equal("PLAY 10", horde.PlayButtonEntryFeeText.text);
			Assert.Same(panel.GemsCurrencySprite, horde.PlayButtonEntryFeeCurrencyImage.sprite);
			Assert.Matches(@"^Ends in (7d 00h 00m 00s|6d 23h 59m \d\ds)$", horde.PlayButtonTimerText.text);
			Assert.Equal("NEXT EVENT", next.TypeTitleText.text);
			Assert.Matches(@"^<color=orange>Boss fight starts in</color> (7d 0h|6d 23h)$", next.StartsInText.text);

			Press("InfoButton", horde);
			var rewards = ((LiveEventsHordeInfoPanelHandler)panel.CurrentInfoPanel).RewardProgressBarHandler.rewardContainers;
			Assert.Equal(new[] { "x100", "x5", "x1" }, rewards.Select(r => r.rewardAmount.text));
			Assert.Equal(new[] { "+5 RANK POINTS", "+10 RANK POINTS", "+15 RANK POINTS" }, rewards.Select(r => r.RankPointsTextRef.text));
			Assert.Equal(new[] { "COMMON 80%", "RARE 20%" }, panel.CurrentInfoPanel.TokensContainer.GetComponentsInChildren<LiveEventTokenHandler>().Select(t => t.RarityText.text + " " + t.AmountText.text)); // its chest's cards
			var button = GameObject.Find("LiveEventsButton").GetComponent<LiveEventsTimerHandler>();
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
			Assert.Equal(0, GameData.Instance.getGems());
			Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
			Assert.True(panel.EntranceFeePopup.gameObject.activeSelf);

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
	public void AtTheHordesEndItsProgressIsKeptAndItsTimeReachesTheLeaderboardsWhosePopupShowsThePlayersPlaceAmongOthers()
	{
		PlayTests.Fresh(() =>
		{
			PlayTheHorde();
			SwimServer.SetScore(1, SwimServer.CreateAccount("Ace"), 90000);
			SwimServer.SetScore(1, SwimServer.CreateAccount("Bolt"), 10);
			Scenes.Type("god"); // the horde's enemies may not end it first: the player survives its first stage, then falls
			Objective first = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
			PlayTests.Until(() => first.IsObjectiveCompleted, 32 * 60);
			Scenes.Type("god");
			FrameLoop.Run(2);
			LiveEventSendLeaderboardScore results = Fall();
			FrameLoop.Run(10);

			var rows = results.leaderboardHandler.local.playersContainer.GetComponentsInChildren<LeaderboardPlayerHandler>();
			Assert.True(results.leaderboardsResultPopup.activeSelf);
			Assert.Equal(new[] { "1 Ace", "2 " + GameData.Instance.getPlayerName(), "3 Bolt" }, rows.Select(r => r.Rank.text + " " + r.Name.text));
			Assert.Equal(results.leaderboardsResultPopupScript.currentScore.text, rows[1].Time.text);
			PlayerRecord global = null;
			LeaderboardController.Instance.getPlayerScore(900, (ok, record) => global = record);
			FrameLoop.Run(2);
			Assert.Equal((int)(results.liveEventTimer.getTime() * 100), global.Score);
			Assert.Equal(1, GameData.Instance.getLiveEventProgress(0));
			Assert.True(GameData.Instance.isLiveEventFinished(0));

			results.continueButton.OnPointerClick(null);
			PlayTests.Until(() => Object.FindObjectOfType<LiveEventsPanelHandler>() != null, 900);
			Scenes.Type("addGems 10"); // the horde again, with the league's best beside its level
			EnterTheHorde(Panel());
			PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
			var board = Object.FindObjectOfType<LiveEventTopPlayers>();
			PlayTests.Until(() => board.GetComponentsInChildren<LiveEventTopPlayerObject>().Length == 3);
			string[] top = board.GetComponentsInChildren<LiveEventTopPlayerObject>().Select(p => p.Name.text + " " + p.Points.text).ToArray();
			Assert.Equal(("Ace 15:00.00", "Bolt 00:00.10"), (top[0], top[2]));
			Assert.StartsWith(new string(GameData.Instance.getPlayerName().Take(8).ToArray()) + " 00:", top[1]); // the player's first time
		});
	}

	[Fact]
	public void TheRunningBossFightIsPlayedFromItsTileForItsFeeToTheBossesDeathAndItsTimeReachesItsLeaderboard()
	{
		Assert.Equal(PlayTests.SignatureCheck, PlayTests.Exceptions(PlayTests.Fresh(() =>
		{
			SwimServer.AddTournament(2, "BossFight", SwimServer.Now - 600, SwimServer.Now + 604800, 1, 2, 3); // the server's week: the boss fight runs, the horde comes next
			SwimServer.AddTournament(1, "Horde", SwimServer.Now + 604800, SwimServer.Now + 1209600, 1, 2, 3);
			PlayTests.Menu();
			Scenes.Type("addCoins 150");
			Press("PlayButton", Tile<LiveEventsBossFightTileHandler>(Panel()));
			Press("EntranceStartButton");
			PlayTests.Until(() => SceneManager.GetActiveScene().name == "Game" && LevelController.Instance != null, 900);
			Assert.Equal((50, "BossFightMission"), (GameData.Instance.getCoins(), GameData.Instance.GetCurrentMission().name));
			PlayTests.Until(() => Object.FindObjectOfType<BossEnemyHandler>() != null, 600);
			HealthHandler boss = Object.FindObjectOfType<BossEnemyHandler>().GetComponent<HealthHandler>();
			Assert.False(boss.GetComponentInChildren<ParticleSystem>().emission.enabled); // its aura, quiet in a live event's fight
			Scenes.Type("god");
			Scenes.Type("dmg 3000");
			FrameLoop.Run(2);
			GameObject.Find("AttackButton").GetComponent<AttackButton>().OnPointerDown(null);
			PlayTests.Until(() => boss.isDead(), 60 * 60); // it comes to the player, who shoots it down
			LiveEventSendLeaderboardScore results = LevelController.Instance.liveEventResults;
			PlayTests.Until(() => results.continueButton.interactable, 900);
			PlayerRecord global = null;
			LeaderboardController.Instance.getPlayerScore(901, (ok, record) => global = record);
			FrameLoop.Run(2);
			Assert.Equal((int)(results.liveEventTimer.getTime() * 100), global.Score);
			Assert.Equal(results.leaderboardsResultPopupScript.currentScore.text, results.leaderboardHandler.local.playersContainer.GetComponentInChildren<LeaderboardPlayerHandler>().Time.text);
			Assert.Equal((1, true), (GameData.Instance.getLiveEventProgress(0), GameData.Instance.isLiveEventFinished(0)));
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
			Assert.Equal(("2", "00:06.05", "+20", "+20"), (result.playerTournamentPositionText.text, result.playerBestTimeText.text, result.currencyRewardAmountText.text, result.rankPointsAmountText.text));
			Assert.Equal("PROMOTED TO THE SILVER LEAGUE", result.leagueInfoText.text);

			Button claim = result.claimButton.GetComponent<Button>();
			claim.OnPointerClick(null);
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
	public void TheHordesLeaderboardsPopupSwitchesBetweenTheLeagueAndTheGlobalBoardByItsHeaders()
	{
		PlayTests.Fresh(() =>
		{
			PlayTheHorde();
			LeaderboardHandler boards = Fall().leaderboardHandler;
			Assert.True(boards.local.gameObject.activeSelf && !boards.Global.activeSelf && !boards.LocalHeader.inActiveEffect.activeSelf);

			Press("GlobalHeader", boards);
			Assert.True(!boards.local.gameObject.activeSelf && boards.Global.activeSelf && boards.LocalHeader.inActiveEffect.activeSelf);
			Assert.Equal(boards.active, boards.GlobalHeader.background.color);

			Press("LocalHeader", boards);
			Assert.True(boards.local.gameObject.activeSelf && !boards.Global.activeSelf && boards.GlobalHeader.inActiveEffect.activeSelf);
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
			Assert.Equal((1, 200), (GameData.Instance.getPlayerRankLevel(), GameData.Instance.getCoins()));

			int gems = GameData.Instance.getGems();
			Scenes.Type("rankup 2");
			PlayTests.OpenTheReward();
			Assert.Equal((2, gems + 20), (GameData.Instance.getPlayerRankLevel(), GameData.Instance.getGems()));
			Assert.Equal(2, GameData.Instance.getPlayerRankRewardGiven());
		});
	}
}
