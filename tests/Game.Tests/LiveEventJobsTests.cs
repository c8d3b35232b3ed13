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

	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	// The loading scene's managers with a boss fight that starts in an hour; the schedule is asked for once SWIM has checked in.
	static LiveEventsController Schedule(System.Action<GameData> profile = null)
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		SwimJobsTests.StartSwim(Settings);
		SwimServer.AddTournament(2, "Boss", SwimServer.Now + 3600, SwimServer.Now + 7200, 4);
		if (profile != null) profile(GameData.Instance);
		Skill rifle = ScriptableObject.CreateInstance<Skill>();
		rifle.Id = "ASSAULT_RIFLE";
		GameData.Instance.getSkills().SkillsDictionary["RIFLE"] = rifle;
		Inspector.Add<LeaderboardController>("LeaderboardController");
		var events = Inspector.Add<LiveEventsController>("LiveEventsController");
		SwimJobsTests.Until(() => events.isRequestTournamentsCompleted());
		return events;
	}

	[Fact]
	public void TournamentsOnTheServerBecomeTheHordeAndBossFightEvents()
	{
		LiveEventsController events = Schedule();
		LiveEvent horde = Assert.Single(events.getEvents(true));
		Assert.Equal(2, events.getEvents(false).Count);
		LiveEvent boss = events.getEvents(false)[1];

		Assert.Equal("HORDE", horde.eventType);
		Assert.Equal(new[] { 1, 2, 3 }, horde.leagueIds);
		Assert.Equal(900, horde.globalLeaderboardId);
		Assert.Equal("Config/LiveEvents/HORDE/HordeMapConfig01", horde.mapConfig);
		Assert.Equal((100, GameCurrency.COINS), (horde.entranceFeeCost, horde.entranceFeeCurrency));
		Assert.Equal(new[] { RewardType.REWARD_COINS, RewardType.REWARD_GEMS, RewardType.REWARD_CHEST }, horde.rewards.ConvertAll(r => r.rewardType));
		Assert.Equal("GoldChest", horde.rewards[2].chestName);
		Assert.Equal(new List<int> { 10, 5 }, horde.rankPointsRewards);
		Assert.Equal(1.5f, horde.difficultyDamageMultiplier);
		Assert.Equal((WeaponIds.ASSAULT_RIFLE, 2), (horde.requiredWeaponId, horde.requiredWeaponLevel));
		Assert.False(events.isWeaponRequirementsMet(horde));
		Assert.Equal("BOSSFIGHT", boss.eventType);
		Assert.Equal(1, boss.eventLevel);
		Assert.Equal((5, GameCurrency.GEMS), (boss.entranceFeeCost, boss.entranceFeeCurrency));
		Assert.Equal(0, boss.requiredWeaponLevel);
		Assert.True(events.isLiveEventAvailable("HORDE"));
		Assert.False(events.isLiveEventAvailable("BOSSFIGHT"));
	}

	[Fact]
	public void AnEndedEventClearsTheHordeProgressAndWaitsForItsResults()
	{
		long ended = Utils.getSystemTimestamp() - 60;
		Schedule(gameData =>
		{
			gameData.setLiveEventEndTimestamp(ended);
			gameData.setLiveEventProgress(0, 3);
			gameData.increaseLiveEventPlayedCount();
			gameData.setLastLiveEventTournamentResult(1, 0, 4, 1234);
		});
		Assert.Equal(0, GameData.Instance.getLiveEventProgress(0));
		Assert.Equal(0, GameData.Instance.getLiveEventPlayedCount());
		Assert.Equal(0, GameData.Instance.getLiveEventEndTimestamp());
		Assert.Equal(ended, GameData.Instance.getLastTournamentEndTimestamp());
	}

	static LiveEventsEntrancePopupHandler EntrancePopup()
	{
		Inspector.Set(TransitionManager.Instance, "fadeImage", new GameObject("fade").AddComponent<Image>());
		var popup = Inspector.Add<LiveEventsEntrancePopupHandler>("EntranceFeePopup", "Title", new GameObject("title").AddComponent<Text>(),
			"entranceFeeValue", new GameObject("fee").AddComponent<Text>(), "entranceFeeCurrencyIcon", new GameObject("icon").AddComponent<Image>());
		FrameLoop.Step();
		return popup;
	}

	[Fact]
	public void EnteringAnEventPaysItsFeeSetsTheHordeSessionAndLoadsTheGame()
	{
		LiveEventsController events = Schedule();
		LiveEvent horde = events.getEvents(true)[0];
		LiveEventsEntrancePopupHandler popup = EntrancePopup();
		GameData.Instance.addCoins(150, "Test");
		int coins = GameData.Instance.getCoins();
		popup.Setup(horde);
		Assert.Equal("100", popup.entranceFeeValue.text);
		popup.startClicked();
		SwimJobsTests.Until(() => SceneManager.GetActiveScene().name == "Game");

		Assert.Equal(coins - 100, GameData.Instance.getCoins());
		Assert.False(popup.gameObject.activeSelf);
		Assert.True(GameData.Instance.isHordeSession());
		Assert.Same(horde, GameData.Instance.getSessionLiveEvent());
		Assert.Equal(7, GameData.Instance.getHordeSessionLevelConfig().levelSeed);
		Assert.Equal(horde.endTimestamp, GameData.Instance.getLiveEventEndTimestamp());
		Assert.Equal(1, GameData.Instance.getLiveEventPlayedCount());
	}

	[Theory]
	[InlineData(GameCurrency.COINS)]
	[InlineData(GameCurrency.GEMS)]
	public void TooLittleCurrencyForTheFeeShowsTheNotEnoughPopupAndEntersNothing(GameCurrency currency)
	{
		LiveEventsController events = Schedule();
		LiveEvent horde = events.getEvents(true)[0];
		horde.entranceFeeCurrency = currency;
		horde.entranceFeeCost = (currency == GameCurrency.GEMS ? GameData.Instance.getGems() : GameData.Instance.getCoins()) + 30;
		LiveEventsEntrancePopupHandler popup = EntrancePopup();
		int lack = 0, coins = GameData.Instance.getCoins(), gems = GameData.Instance.getGems();
		GameData.Instance.NotEnoughCoins += missing => lack = missing;
		GameData.Instance.NotEnoughGems += missing => lack = -missing;
		popup.Setup(horde);
		popup.startClicked();
		FrameLoop.Run(120);

		Assert.Equal(currency == GameCurrency.GEMS ? -30 : 30, lack);
		Assert.Equal((coins, gems), (GameData.Instance.getCoins(), GameData.Instance.getGems()));
		Assert.True(popup.gameObject.activeSelf);
		Assert.False(GameData.Instance.isLiveEventSession());
		Assert.NotEqual("Game", SceneManager.GetActiveScene().name);
	}
}
