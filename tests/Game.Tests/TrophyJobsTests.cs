using System.Collections.Generic;
using System.Reflection;
using Game.Tests;
using Play;
using Swim.Social;
using UnityEngine;
using Xunit;

// The trophy jobs: progress and the server's count of players, the trophy room and its claims, the collection rewards, the banner.
public class TrophyJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
	}

	static TrophyTier Tier(string nameId, int tokens)
	{
		TrophyTier tier = ScriptableObject.CreateInstance<TrophyTier>();
		tier.NameId = nameId;
		tier.TokensRewarded = tokens;
		return tier;
	}

	static Trophy NewTrophy(string id, int target, TrophyTier tier, string condition = null, string value = null)
	{
		Trophy trophy = ScriptableObject.CreateInstance<Trophy>();
		trophy.Id = id;
		trophy.DescriptionId = id + "_DESC";
		trophy.TargetValueProgress = target;
		trophy.Tier = tier;
		trophy.Conditions = new List<TrophyCondition>();
		if (condition != null)
			trophy.Conditions.Add(new TrophyCondition { ConditionName = condition, ConditionValue = value });
		return trophy;
	}

	/// <summary>The trophies' config: the tutorial's trophy, two to collect things, one to kill bosses, one tier each for the last three.</summary>
	static PioneerTrophies Config()
	{
		PioneerTrophies trophies = ScriptableObject.CreateInstance<PioneerTrophies>();
		trophies.BronzeTier = Tier("TROPHY_BRONZE", 5);
		trophies.SilverTier = Tier("TROPHY_SILVER", 10);
		trophies.GoldTier = Tier("TROPHY_GOLD", 20);
		trophies.FinishTutorial = NewTrophy("FINISH_TUTORIAL", 1, trophies.BronzeTier);
		trophies.CollectSomethingTrophies = new List<Trophy> { NewTrophy("COLLECT_COINS", 100, trophies.BronzeTier, "ITEM", "COINS"), NewTrophy("COLLECT_GEMS", 50, trophies.SilverTier, "ITEM", "GEMS") };
		trophies.KillBossesTrophies = new List<Trophy> { NewTrophy("KILL_BOSSES", 3, trophies.GoldTier) };
		trophies.RewardsForCollection = new List<CollectionsReward>();
		typeof(PioneerTrophies).GetMethod("initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(trophies, null);
		return trophies;
	}

	/// <summary>The loading scene's managers with a new profile and the given trophies' config.</summary>
	static GameData StartGame(PioneerTrophies trophies)
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		TrophiesManager.TrophyCompleted = null;
		TrophiesManager.TrophyClaimed = null;
		Scenes.Add<AudioManager>();
		Scenes.Add<SoundConfig>();
		Scenes.Add<RarityConfig>();
		GameData gameData = Scenes.Add<GameData>();
		Inspector.Set(gameData, "_pioneerTrophies", trophies);
		FrameLoop.Step();
		return gameData;
	}

	[Fact]
	public void AddedProgressIsSavedAndReachingTheTargetMakesTheTrophyReadyToClaim()
	{
		PioneerTrophies trophies = Config();
		GameData gameData = StartGame(trophies);
		Trophy coins = trophies.CollectSomethingTrophies[0];

		TrophiesManager.AddTrophyProgress(coins, 60, new Dictionary<string, string> { { "ITEM", "COINS" } });
		Assert.Equal(60, gameData.GetTrophyProgress(coins));
		Assert.False(coins.IsProgressCompleted() || coins.IsReadyToClaim());

		TrophiesManager.AddTrophyProgress(coins, 60);
		gameData.savePlayerData();
		FrameLoop.Step();
		Object.Destroy(gameData.gameObject);
		FrameLoop.Step();
		gameData = Inspector.Set(Scenes.Add<GameData>(), "_pioneerTrophies", trophies);
		FrameLoop.Step();

		Assert.Equal(100, gameData.GetTrophyProgress(coins));
		Assert.True(coins.IsProgressCompleted());
		Assert.True(coins.IsReadyToClaim());
	}

	[Fact]
	public void ConditionsThatDoNotMatchOrAreMissingWhenMandatoryAddNothing()
	{
		PioneerTrophies trophies = Config();
		GameData gameData = StartGame(trophies);
		Trophy coins = trophies.CollectSomethingTrophies[0];

		TrophiesManager.AddListTrophyProgress(trophies.CollectSomethingTrophies, 30, new Dictionary<string, string> { { "ITEM", "GEMS" } });
		TrophiesManager.AddTrophyProgress(coins, 30, null, true);

		Assert.Equal(0, gameData.GetTrophyProgress(coins));
		Assert.Equal(30, gameData.GetTrophyProgress(trophies.CollectSomethingTrophies[1]));
	}

	[Fact]
	public void ACompletedTrophyIsCountedOnceOnTheServerAndTheCountComesBack()
	{
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		TrophiesManager.TrophyCompleted = null;
		SwimJobsTests.StartSwim();
		SwimJobsTests.Until(() => SocialSDK.Instance != null && SocialSDK.Instance.IsCheckedIn);
		GameData gameData = GameData.Instance;
		PioneerTrophies trophies = Config();
		Inspector.Set(gameData, "_pioneerTrophies", trophies);
		((PlayerData)Inspector.Get(gameData, "_playerData")).fillTrophiesData();
		gameData.InitTrophiesAmount();
		Trophy bosses = trophies.KillBossesTrophies[0];
		var completed = new List<Trophy>();
		TrophiesManager.TrophyCompleted += completed.Add;

		TrophiesManager.AddListTrophyProgress(trophies.KillBossesTrophies, 3);
		TrophiesManager.AddListTrophyProgress(trophies.KillBossesTrophies, 1);
		TrophiesManager.SetTrophyProgress(bosses, 1);
		FrameLoop.Run(3);
		gameData.SetLastTrophiesRedisRequestTimestamp(0);
		TrophiesManager.UpdateTrophiesSuccessfulPlayersAmounts();
		FrameLoop.Run(3);

		Assert.Equal(new List<Trophy> { bosses }, completed);
		Assert.Equal(3, gameData.GetTrophyProgress(bosses));
		Assert.Equal(1, gameData.GetTrophiesData()[bosses.Id].SuccessfulPlayersAmount);
	}
}
