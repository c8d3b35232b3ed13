using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Game.Tests;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Res = System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>;

// The daily jobs as the main menu runs them: login rewards, the reward calendar and daily tasks, set up by Swrve's resources.
public class DailyJobsTests : IDisposable
{
	GameData started;

	// GameData stays subscribed to scene changes after the test: without databases it reads none in the next tests' scenes
	public void Dispose()
	{
		if ((object)started != null) started.dailyRewardsDatabase = null;
	}

	static readonly Res Login = new Res
	{
		{ "DailyRewards", new Dictionary<string, string> { { "Count", "3" }, { "DailyReward_0", "coins,COINS,100" }, { "DailyReward_1", "gems,GEMS,5" },
			{ "DailyReward_2", "crystals,CRYSTALS,2" }, { "ChestCount", "1" }, { "ChestReward_0", "LoginChest,2" } } },
		{ "DailyRewardsCalendar", new Dictionary<string, string> { { "Count", "1" },
			{ "DailyCalendar_0", "WINTER,WINTER_EVENT,WINTER_TAB,2," + DateTime.UtcNow.ToString("d-M") + ",3,CalendarChest,1," } } },
		{ "DailyRewardsCalendarConfig", new Dictionary<string, string> { { "WINTER_0", "gems,GEMS,5" }, { "WINTER_1", "coins,COINS,50" } } },
		{ "DailyTasks", new Dictionary<string, string> { { "Count", "4" }, { "BigCount", "2" }, { "ChestCount", "1" }, { "ChestTask_0", "TaskChest,4" },
			{ "RerollCost", "5,10,15" }, { "DailyTask_0", "S0,1,,true,1,coins,COINS,10" }, { "DailyTask_1", "S1,1,,true,1,coins,COINS,10" },
			{ "DailyTask_2", "S2,1,,true,1,coins,COINS,10" }, { "DailyTask_3", "S3,1,,true,1,coins,COINS,10" },
			{ "DailyBigTask_0", "B0,3,,true,7,gems,GEMS,4" }, { "DailyBigTask_1", "B1,3,,true,7,gems,GEMS,4" } } },
	};

	static T Asset<T>(string name) where T : ScriptableObject
	{
		T asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		return asset;
	}

	static T RewardType<T>(string id) where T : DailyRewardType
	{
		T type = Asset<T>(id);
		type.ID = id;
		return type;
	}

	// GameData with its databases and the daily tasks' trophies; Swrve's resources are read when the main menu loads.
	GameData StartMenu()
	{
		FrameLoop.Reset();
		SwrveComponent swrve = Inspector.Add<SwrveComponent>("Swrve");
		Object.DontDestroyOnLoad(swrve.gameObject);
		PioneerTrophies trophies = ScriptableObject.CreateInstance<PioneerTrophies>();
		TrophyTier tier = ScriptableObject.CreateInstance<TrophyTier>();
		foreach (string id in new[] { "S0", "S1", "S2", "S3", "B0", "B1" })
		{
			Trophy trophy = Asset<Trophy>(id);
			trophy.Id = id;
			trophy.Tier = tier;
			trophy.isDailyTask = true;
			trophies.TrophiesDictionary.Add(id, trophy);
		}
		DailyRewards rewards = Asset<DailyRewards>("DailyRewards");
		rewards.dailyRewardsTypesList = new DailyRewardType[] { RewardType<DailyRewardTypeCoins>("coins"), RewardType<DailyRewardTypeGems>("gems"), RewardType<DailyRewardTypeCrystal>("crystals") };
		rewards.chests = new List<TokenCurrencyChest> { Asset<TokenCurrencyChest>("LoginChest"), Asset<TokenCurrencyChest>("CalendarChest"), Asset<TokenCurrencyChest>("TaskChest") };
		DailyTasks tasks = Asset<DailyTasks>("DailyTasks");
		tasks.tasksList = new[] { false, false, true };
		GameData gameData = started = Inspector.Add<GameData>("GameData", "_pioneerTrophies", trophies, "_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>(),
			"dailyRewardsDatabase", rewards, "dailyTasksDatabase", tasks);
		Inspector.Add<InternetConnectionManager>("InternetConnectionManager");
		Inspector.Add<AdvertisementManager>("AdvertisementManager");
		FrameLoop.Step();
		swrve.SDK.UserResources = Login;
		SceneManager.LoadScene("MainMenu");
		FrameLoop.Step();
		return gameData;
	}

	// A scene object as its prefab holds it: every empty GameObject or UI field gets a child of its own, colour lists four colours.
	static T Wire<T>(T component, Transform parent = null) where T : Component
	{
		if (parent != null) component.transform.SetParent(parent);
		foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.FieldType == typeof(Color[])) f.SetValue(component, new Color[4]);
			if (f.GetValue(component) as Object != null || f.FieldType != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(Object).Assembly))
				continue;
			GameObject child = new GameObject(f.Name);
			child.transform.SetParent(component.transform);
			f.SetValue(component, f.FieldType == typeof(GameObject) ? child : f.FieldType == typeof(Transform) ? child.transform : (object)child.AddComponent(f.FieldType));
		}
		return component;
	}

	static DailyRewardPanel LoginPanel(bool isCalendar, int days)
	{
		DailyRewardPanel panel = Inspector.Add<DailyRewardPanel>("DailyRewardPanel", "isCalendar", isCalendar);
		for (int i = 0; i < days; i++)
			Wire(new GameObject("Day" + i).AddComponent<DailyRewardTile>(), panel.transform).dailyRewardPanel = panel;
		return panel;
	}

	static DailyRewardChestTile RewardChest(GameData gameData, bool isCalendar)
	{
		return Wire(Inspector.Add<DailyRewardChestTile>("RewardChest", "isCalendar", isCalendar, "dailyRewardsDatabase", gameData.dailyRewardsDatabase));
	}

	// The shop's chest opening panel, which the chest tiles hand their chest to.
	static ChestOpeningPanelHandler ChestOpening(GameData gameData)
	{
		gameData.tutorialFirstGameplayCompleted = true;
		GameObject holder = new GameObject("ChestOpeningPanel");
		holder.SetActive(false);
		ChestOpeningPanelHandler panel = holder.AddComponent<ChestOpeningPanelHandler>();
		Inspector.Add<ShopManager>("ShopManager", "ChestOpeningPanel", panel);
		return panel;
	}

	[Fact]
	public void TodaysLoginRewardIsCollectedOnceThroughItsTypeAndTheBadgeCountsIt()
	{
		GameData gameData = StartMenu();
		DailyRewardPanel panel = LoginPanel(false, 3);
		DailyLoginNotifications badge = Wire(Inspector.Add<DailyLoginNotifications>("Badge", "checkDailyRewardsNotifications", true));
		FrameLoop.Step();
		DailyRewardTile[] tiles = panel.GetComponentsInChildren<DailyRewardTile>();
		int coins = gameData.getCoins();
		Assert.Equal("1", badge.notificationCount.text);
		Assert.Equal("+100", tiles[0].amountText.text);
		Assert.False(tiles[0].checkmark.activeSelf);

		panel.CollectButtonPress();

		Assert.Equal(coins + 100, gameData.getCoins());
		Assert.True(tiles[0].checkmark.activeSelf);
		Assert.Equal("0", badge.notificationCount.text);
	}

	[Fact]
	public void ALoginRewardIsNotCollectedTwiceNorBeforeItsDay()
	{
		GameData gameData = StartMenu();
		DailyRewardPanel panel = LoginPanel(false, 3);
		FrameLoop.Step();
		panel.CollectButtonPress();
		int coins = gameData.getCoins(), gems = gameData.getGems();

		panel.CollectButtonPress();
		panel.SelectDay(1);
		panel.CollectButtonPress();
		Assert.Equal(coins, gameData.getCoins());
		Assert.Equal(gems, gameData.getGems());
		Assert.Equal(0, gameData.GetLastDailyReward());

		gameData.SetDebugDailyReward(-2, Utils.getSystemTimestamp() - 86400); // the last reward was collected yesterday
		panel.CollectButtonPress();
		Assert.Equal(gems + 5, gameData.getGems());
		Assert.True(panel.GetComponentsInChildren<DailyRewardTile>()[1].checkmark.activeSelf);
	}

	[Fact]
	public void AMissedDayEmptiesAPartlyFilledLoginChestButKeepsAFullOne()
	{
		GameData gameData = StartMenu();
		DailyRewardPanel panel = LoginPanel(false, 3);
		DailyRewardChestTile chest = RewardChest(gameData, false);
		FrameLoop.Step();
		panel.CollectButtonPress();
		Assert.Equal(1, gameData.GetDailyRewardChestCount());

		gameData.SetDebugDailyReward(-2, Utils.getSystemTimestamp() - 2 * 86400);
		chest.RefreshStatus();
		Assert.Equal(0, gameData.GetDailyRewardChestCount());
		Assert.False(chest.claimPanel.activeSelf);

		gameData.SetDebugDailyChest(2);
		chest.RefreshStatus();
		Assert.Equal(2, gameData.GetDailyRewardChestCount());
		Assert.True(chest.claimPanel.activeSelf);
	}
}
