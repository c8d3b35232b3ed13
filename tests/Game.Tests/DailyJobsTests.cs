/*
 * Runs the main menu's daily features against one GameData. StartMenu builds that GameData with
 * its reward and task databases and the trophies, gives Swrve the resource tables, and loads
 * MainMenu. Each test then builds panels and tiles with Wire and lets them start with a
 * FrameLoop.Step. It presses their buttons and checks coins, gems, chest counts and which objects
 * are active. StartMenu has to come first: the panels read the databases from the GameData it
 * returns, and Dispose clears the database on that same object.
 */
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
	/// <summary>
	/// The GameData made by the last StartMenu call, kept so Dispose can reach it.
	/// </summary>
	GameData started;

	// GameData stays subscribed to scene changes after the test: without databases it reads none in the next tests' scenes
	public void Dispose()
	{
		// Casting to object compares references and skips Unity's overloaded ==, so the database
		// is cleared even when the GameData has already been destroyed.
		if ((object)started != null) started.dailyRewardsDatabase = null;
	}

	/// <summary>
	/// The default resource tables. Day 0's reward shows on tile 0 as "+100" and pays 100 coins.
	/// Day 1 pays 5 gems. The calendar entry carries today's UtcNow date, so the calendar is
	/// running when the test runs, and its WINTER_0 line pays 5 gems. Each task line starts with a
	/// trophy id that StartMenu creates. A small task is worth 1 point and a big task 3, so one of
	/// each makes the 4 that ChestTask_0 asks for.
	/// </summary>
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

	// A calendar of daily tasks instead of the rewards calendar: a small and a big task, the chest for all their points.
	static Res TaskCalendar()
	{
		// The copy constructor copies only the outer dictionary and shares the inner tables with
		// Login. Removing or replacing whole entries, as below, leaves Login unchanged.
		Res resources = new Res(Login);
		resources.Remove("DailyRewardsCalendar");
		// The date is today again, so the task calendar is running. TaskChest is the chest the
		// test expects to open.
		resources["DailyTasksCalendar"] = new Dictionary<string, string> { { "Count", "1" }, { "TaskCalendar_0", "SPRING,SPRING_EVENT,SPRING_TAB,2," + DateTime.UtcNow.ToString("d-M") + ",3,TaskChest," } };
		// S0 is worth 1 point and B0 is worth 3. Together they make the "4/4" that the calendar
		// test reads, and only S0 pays coins (10).
		resources["DailyTasksCalendarConfig"] = new Dictionary<string, string> { { "SPRING_0", "S0,1,,true,3,coins,COINS,10" }, { "SPRING_1", "B0,3,,true,3,gems,GEMS,4,TRUE" } };
		return resources;
	}

	static T Asset<T>(string name) where T : ScriptableObject
	{
		// The asset's name is what the tests compare against, as in
		// opening.ChestsConfigs.Single().name.
		T asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		return asset;
	}

	static T RewardType<T>(string id) where T : DailyRewardType
	{
		T type = Asset<T>(id);
		// The IDs coins, gems and crystals are the same words that the reward lines in the
		// resource tables begin with.
		type.ID = id;
		return type;
	}

	// GameData with its databases and the daily tasks' trophies; Swrve's resources are read when the main menu loads.
	GameData StartMenu(Res resources = null)
	{
		FrameLoop.Reset();
		SwrveComponent swrve = Inspector.Add<SwrveComponent>("Swrve");
		// The Swrve object must outlive LoadScene("MainMenu"), because its UserResources are set
		// before the load and read during it.
		Object.DontDestroyOnLoad(swrve.gameObject);
		PioneerTrophies trophies = ScriptableObject.CreateInstance<PioneerTrophies>();
		TrophyTier tier = ScriptableObject.CreateInstance<TrophyTier>();
		// One trophy for each task id in the tables. GetDailyTaskDict lookups, SlotTrophies and
		// Complete all index by these ids, so every id used in the resources needs an entry here.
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
		// These names match the chest names in the resource tables: LoginChest, CalendarChest and
		// TaskChest.
		rewards.chests = new[] { "LoginChest", "CalendarChest", "TaskChest" }.Select(name => Asset<TokenCurrencyChest>(name)).ToList();
		DailyTasks tasks = Asset<DailyTasks>("DailyTasks");
		// Three task slots, where only the third takes a big task. The tests check that
		// panel.tasks has 3 entries and that trophies[2] starts with "B".
		tasks.tasksList = new[] { false, false, true };
		// The GameData gets its trophies, skills and both databases through name/value field
		// pairs, and is kept in started for Dispose.
		GameData gameData = started = Inspector.Add<GameData>("GameData", "_pioneerTrophies", trophies, "_pioneerSkills", ScriptableObject.CreateInstance<PioneerSkills>(),
			"dailyRewardsDatabase", rewards, "dailyTasksDatabase", tasks);
		Inspector.Add<InternetConnectionManager>("InternetConnectionManager");
		Inspector.Add<AdvertisementManager>("AdvertisementManager");
		// The first Step lets the new managers start. The resources must then be in place before
		// the scene load, and the second Step lets that load run.
		FrameLoop.Step();
		swrve.SDK.UserResources = resources ?? Login;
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
			// Every Color[] field is replaced with four default colours, even if it was already
			// set.
			if (f.FieldType == typeof(Color[])) f.SetValue(component, new Color[4]);
			// Skips fields that already hold a live Unity object. Also skips fields that are
			// neither GameObject nor a component type from Unity's own assembly, which means
			// game-defined component fields stay empty.
			if (f.GetValue(component) as Object != null || f.FieldType != typeof(GameObject) && !(typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == typeof(Object).Assembly))
				continue;
			GameObject child = new GameObject(f.Name);
			child.transform.SetParent(component.transform);
			// A Transform field takes the child's own transform, because a GameObject always has
			// exactly one Transform and cannot be given a second.
			f.SetValue(component, f.FieldType == typeof(GameObject) ? child : f.FieldType == typeof(Transform) ? child.transform : (object)child.AddComponent(f.FieldType));
		}
		return component;
	}

	static DailyRewardPanel LoginPanel(bool isCalendar, int days)
	{
		// One tile is made for each day, in order under the panel, so GetComponentsInChildren
		// returns them by day index, as in tiles[0] and tiles[1].
		DailyRewardPanel panel = Inspector.Add<DailyRewardPanel>("DailyRewardPanel", "isCalendar", isCalendar);
		for (int i = 0; i < days; i++)
			Wire(new GameObject("Day" + i).AddComponent<DailyRewardTile>(), panel.transform).dailyRewardPanel = panel;
		return panel;
	}

	// The tasks panel makes a tile a slot from its prefab, which waits asleep among the assets.
	static DailyTasksPanel TasksPanel(GameData gameData, bool isCalendar = false)
	{
		// The chest tile and the panel share the GameData's task database, so progress written by
		// the panel is what the chest tile shows.
		GameObject assets = new GameObject("Assets");
		assets.SetActive(false);
		DailyTaskTile tile = Wire(new GameObject("DailyTaskTile").AddComponent<DailyTaskTile>(), assets.transform);
		DailyTaskChestTile chest = Wire(Inspector.Add<DailyTaskChestTile>("TaskChest", "isCalendar", isCalendar, "dailyTasksDatabase", gameData.dailyTasksDatabase));
		return Wire(Inspector.Add<DailyTasksPanel>("DailyTasksPanel", "isCalendar", isCalendar, "dailyTasksDatabase", gameData.dailyTasksDatabase, "taskPrefab", tile.gameObject, "chestPanel", chest));
	}

	static List<string> SlotTrophies(GameData gameData)
	{
		// Maps each of the three slots to its task's trophy id, through GetDailyTaskID and the
		// database's task dictionary.
		return Enumerable.Range(0, 3).Select(slot => gameData.dailyTasksDatabase.GetDailyTaskDict()[gameData.GetDailyTaskID(slot)].trophyID).ToList();
	}

	// The trophy reaches its target, as TrophiesManager.SetTrophyProgress would save it (still empty: the trophies' jobs fill it)
	static void Complete(GameData gameData, string trophyId)
	{
		SavedTrophyData saved = gameData.GetTrophiesData()[trophyId];
		// GetTrophiesData must already hold an entry for the id; the target value comes from the
		// trophy asset made in StartMenu.
		saved.Progress = gameData.getTrophies().TrophiesDictionary[trophyId].TargetValueProgress;
		saved.ReadyToClaim = true;
	}

	static DailyRewardChestTile RewardChest(GameData gameData, bool isCalendar)
	{
		// isCalendar chooses between the login chest and the calendar's chest; both read the same
		// rewards database.
		return Wire(Inspector.Add<DailyRewardChestTile>("RewardChest", "isCalendar", isCalendar, "dailyRewardsDatabase", gameData.dailyRewardsDatabase));
	}

	// The shop's chest opening panel, which the chest tiles hand their chest to; it stays asleep in a closed screen (the chests' jobs run it).
	static ChestOpeningPanelHandler ChestOpening(GameData gameData)
	{
		gameData.tutorialFirstGameplayCompleted = true;
		GameObject screen = new GameObject("ShopScreen");
		// The screen and the holder start inactive. The tests read activeSelf, which becomes true
		// when the panel turns itself on even under the inactive screen.
		screen.SetActive(false);
		GameObject holder = new GameObject("ChestOpeningPanel");
		holder.transform.SetParent(screen.transform);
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
		// Lets the panel, its tiles and the badge start and read today's state from GameData.
		FrameLoop.Step();
		DailyRewardTile[] tiles = panel.GetComponentsInChildren<DailyRewardTile>();
		int coins = gameData.getCoins();
		// One reward is waiting, so the badge shows "1"; once it is collected the badge drops to
		// "0".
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

		// A second press on the same day, and a press on day 1 before its day, both pay nothing
		// and leave the last reward at 0.
		panel.CollectButtonPress();
		panel.SelectDay(1);
		panel.CollectButtonPress();
		Assert.Equal(coins, gameData.getCoins());
		Assert.Equal(gems, gameData.getGems());
		Assert.Equal(0, gameData.GetLastDailyReward());

		gameData.SetDebugDailyReward(-2, Utils.getSystemTimestamp() - 86400); // the last reward was collected yesterday
		// With the last collection moved a day back, the same button now collects day 1's 5 gems
		// and ticks tile 1.
		panel.CollectButtonPress();
		Assert.Equal(gems + 5, gameData.getGems());
		Assert.True(panel.GetComponentsInChildren<DailyRewardTile>()[1].checkmark.activeSelf);
	}

	[Fact]
	public void TheLoginPopupOpensOnTheTabWithSomethingToClaim()
	{
		GameData gameData = StartMenu();
		DailyRewardPanel panel = LoginPanel(false, 3);
		GameObject closedShop = new GameObject("Shop");
		closedShop.SetActive(false);
		// The tab helpers have empty on/off/tab arrays, so switching tabs only toggles each Panel.
		// Every Panel starts inactive, which makes activeSelf show exactly which tab the popup
		// opened.
		TabHelper[] tabs = Enumerable.Range(0, 3).Select(i => new TabHelper { Panel = new GameObject("Tab" + i), onTab = new GameObject[0], offTab = new GameObject[0], tabs = new GameObject[0] }).ToArray();
		Array.ForEach(tabs, tab => tab.Panel.SetActive(false));
		DailyLoginPopup popup = Wire(Inspector.Add<DailyLoginPopup>("DailyLoginPopup", "tabs", tabs, "shop", closedShop.AddComponent<ShopPanelHandler>()));
		// Turning the popup off and then on runs its enable logic, which is where it picks the
		// tab.
		popup.gameObject.SetActive(false);
		FrameLoop.Step();

		popup.gameObject.SetActive(true);
		FrameLoop.Step();
		Assert.True(tabs[0].Panel.activeSelf);
		popup.CloseClicked();
		panel.CollectButtonPress();
		// There is no Step before these asserts, so the tab is chosen during SetActive(true)
		// itself. After collecting the login reward, only the calendar's day is left to claim, so
		// tab 2 opens.
		popup.gameObject.SetActive(true);
		Assert.True(tabs[2].Panel.activeSelf); // the calendar's day is still to claim
		Assert.False(tabs[0].Panel.activeSelf);
		Assert.True(popup.calendarRewardsOB.activeSelf);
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

		// Moving the last collection two days back counts as a missed day. The chest count of 1
		// drops to 0 and its claim panel hides.
		gameData.SetDebugDailyReward(-2, Utils.getSystemTimestamp() - 2 * 86400);
		chest.RefreshStatus();
		Assert.Equal(0, gameData.GetDailyRewardChestCount());
		Assert.False(chest.claimPanel.activeSelf);

		// 2 matches the "LoginChest,2" entry, so the chest counts as full. A full chest keeps its
		// count through the missed day and shows its claim panel.
		gameData.SetDebugDailyChest(2);
		chest.RefreshStatus();
		Assert.Equal(2, gameData.GetDailyRewardChestCount());
		Assert.True(chest.claimPanel.activeSelf);
	}

	[Fact]
	public void TheCalendarsChestIsClaimedOnceItsDaysAreCollected()
	{
		GameData gameData = StartMenu();
		DailyCalendarPopupUIHandler popup = Wire(Inspector.Add<DailyCalendarPopupUIHandler>("CalendarPopup", "renderedTextureHandler", Inspector.Add<RenderedToTextureObjectHandler>("Rendered")));
		DailyRewardPanel panel = LoginPanel(true, 2);
		DailyRewardChestTile chest = RewardChest(gameData, true);
		ChestOpeningPanelHandler opening = ChestOpening(gameData);
		FrameLoop.Step();
		// Only the first part of the title is checked, with Contains, because the popup may add
		// more to the text.
		Assert.Contains("CALENDAR_REWARDS_EVENT_POPUP_TITLE", popup.titleText.text);
		int gems = gameData.getGems();

		panel.CollectButtonPress();
		// Day 0 of the WINTER calendar pays 5 gems, and after that the calendar chest's claim
		// panel is shown.
		Assert.Equal(gems + 5, gameData.getGems());
		Assert.True(chest.claimPanel.activeSelf);
		chest.ClaimButtonPress();
		Assert.True(opening.gameObject.activeSelf);
		Assert.Equal("CalendarChest", opening.ChestsConfigs.Single().name);
		opening.ContinueButtonAction();

		// A claimed calendar chest is recorded as -1. The tile shows this as claimed and hides the
		// claim button.
		Assert.Equal(-1, gameData.GetDailyRewardChestCount(true));
		chest.RefreshStatus();
		Assert.True(chest.chestCalimedObject.activeSelf);
		Assert.False(chest.claimPanel.activeSelf);
	}

	[Fact]
	public void TheTaskCalendarsChestOpensOnceAllItsTasksAreDone()
	{
		GameData gameData = StartMenu(TaskCalendar());
		DailyCalendarPopupUIHandler popup = Wire(Inspector.Add<DailyCalendarPopupUIHandler>("CalendarPopup", "renderedTextureHandler", Inspector.Add<RenderedToTextureObjectHandler>("Rendered")));
		DailyTasksPanel panel = TasksPanel(gameData, true);
		ChestOpeningPanelHandler opening = ChestOpening(gameData);
		FrameLoop.Step();
		Assert.Contains("CALENDAR_TASKS_EVENT_POPUP_TITLE", popup.titleText.text);
		DailyTaskChestTile chest = panel.chestPanel;
		int coins = gameData.getCoins();

		for (int slot = 0; slot < 2; slot++)
		{
			// Before both tasks are done, the claim press must not open the chest panel.
			chest.ClaimButtonPress();
			Assert.False(opening.gameObject.activeSelf);
			Complete(gameData, gameData.GetCalendarTask(slot).trophyID);
			panel.tasks[slot].ButtonPress();
		}
		// Only S0 pays coins (10); B0 pays gems. The 1 + 3 points fill the chest to "4/4".
		Assert.Equal(coins + 10, gameData.getCoins());
		Assert.Equal("4/4", chest.progressText.text);
		chest.ClaimButtonPress();
		Assert.Equal("TaskChest", opening.ChestsConfigs.Single().name);
		opening.ContinueButtonAction();

		// As with the rewards calendar, a claimed task-calendar chest is stored as -1.
		Assert.Equal(-1, gameData.GetDailyTaskChestCount(true));
		Assert.False(chest.claimPanel.activeSelf);
	}

	[Fact]
	public void TheCalendarsChestWaitsForItsDaysAndTomorrowsRewardForTomorrow()
	{
		GameData gameData = StartMenu();
		DailyRewardPanel panel = LoginPanel(true, 2);
		DailyRewardChestTile chest = RewardChest(gameData, true);
		ChestOpeningPanelHandler opening = ChestOpening(gameData);
		FrameLoop.Step();
		int coins = gameData.getCoins();

		// Claiming the calendar chest with no days collected, and collecting tomorrow's day, both
		// leave coins, the chest count and day "1" untouched.
		chest.ClaimButtonPress();
		panel.SelectDay(1);
		panel.CollectButtonPress();

		Assert.False(opening.gameObject.activeSelf);
		Assert.Equal(coins, gameData.getCoins());
		Assert.Equal(0, gameData.GetDailyRewardChestCount(true));
		Assert.False(gameData.IsCalendarCollected("1"));
	}

	[Fact]
	public void DailyTasksAreDrawnWithoutRepeatsAndDoneOnesGiveRewardPointsAndTheChest()
	{
		GameData gameData = StartMenu();
		DailyTasksPanel panel = TasksPanel(gameData);
		ChestOpeningPanelHandler opening = ChestOpening(gameData);
		FrameLoop.Step();
		List<string> trophies = SlotTrophies(gameData);
		Assert.Equal(3, panel.tasks.Count);
		// The three slots hold three different trophies, and the big task is in slot 2.
		Assert.Equal(3, trophies.Distinct().Count());
		Assert.StartsWith("B", trophies[2]);
		int coins = gameData.getCoins(), gems = gameData.getGems();

		Complete(gameData, trophies[0]);
		panel.tasks[0].ButtonPress();
		// A done small task pays its 10 coins and 1 point, which shows as "1/4". That is not
		// enough to claim.
		Assert.Equal(coins + 10, gameData.getCoins());
		Assert.Equal("1/4", panel.chestPanel.progressText.text);
		Assert.False(panel.chestPanel.claimPanel.activeSelf);

		Complete(gameData, trophies[2]);
		panel.tasks[2].ButtonPress();
		// The big task pays 4 gems and 3 points, which reaches 4/4 and shows the claim panel.
		Assert.Equal(gems + 4, gameData.getGems());
		Assert.True(panel.chestPanel.claimPanel.activeSelf);
		panel.chestPanel.ClaimButtonPress();
		Assert.Equal("TaskChest", opening.ChestsConfigs.Single().name);
		opening.ContinueButtonAction();
		// The daily task chest goes back to 0 and the collected times count up, unlike the
		// calendar's -1.
		Assert.Equal(0, gameData.GetDailyTaskChestCount());
		Assert.Equal(1, gameData.GetDailyTaskChestCollectedTimes());
	}

	[Fact]
	public void ARerollCostsGemsTooFewChangeNothingAndRerollAllRedrawsEverySlot()
	{
		GameData gameData = StartMenu();
		DailyTasksPanel panel = TasksPanel(gameData);
		FrameLoop.Step();
		int lack = 0;
		// NotEnoughGems reports how many gems are missing.
		gameData.NotEnoughGems += missing => lack = missing;
		// Sets the balance to exactly 4 gems, whatever it was.
		gameData.addGems(4 - gameData.getGems(), "Test");
		List<string> before = SlotTrophies(gameData);

		// Pressing an unfinished task rerolls it. One reroll costs 5, so 4 gems are short by 1.
		// RerollAll costs 15, so they are short by 11, and neither changes the slots or the
		// balance.
		panel.tasks[0].ButtonPress();
		Assert.Equal(1, lack);
		panel.RerollAll();
		Assert.Equal(11, lack);
		Assert.Equal(before, SlotTrophies(gameData));
		Assert.Equal(4, gameData.getGems());

		// With 20 gems, one reroll leaves 15. The new slot-0 trophy is none of the previous three,
		// and slots 1 and 2 stay as they were.
		gameData.addGems(16, "Test");
		panel.tasks[0].ButtonPress();
		List<string> rerolled = SlotTrophies(gameData);
		Assert.Equal(15, gameData.getGems());
		Assert.DoesNotContain(rerolled[0], before);
		Assert.Equal(before.Skip(1), rerolled.Skip(1));

		// RerollAll spends the remaining 15 gems and gives every slot a new trophy. The three are
		// still all different.
		panel.RerollAll();
		List<string> all = SlotTrophies(gameData);
		Assert.Equal(0, gameData.getGems());
		Assert.Equal(3, all.Distinct().Count());
		Assert.All(Enumerable.Range(0, 3), slot => Assert.NotEqual(rerolled[slot], all[slot]));
	}
}
