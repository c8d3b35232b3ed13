/*
 * Drives whole missions through the Game scene. StartGame prepares a profile and the global
 * managers. Objective wraps an objective component into the asset that a Mission lists. Level puts
 * the mission into the session and builds the scene, and KillEnemy passes one kill through the
 * spawner bookkeeping. Tests then step frames and read completion, XP, coins and the level's end
 * state from GameData. The internal helpers are reused by ObjectiveJobsTests and
 * ObjectiveRulesTests, whose Dispose calls this one to clear the same shared state.
 */
using System.IO;
using System.Reflection;
using Game.Tests;
using GoogleMobileAds.Api;
using Play;
using SwrveUnity;
using UnityEngine;
using Xunit;

// The mission jobs: a mission's objectives in a level, its result, the failure, revive and pause screens.
public class MissionJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose()
	{
		// PlayerPrefs.Save after DeleteAll writes out the emptied store. MobileAds.Fill goes back
		// to false because the coin-multiplying theory turns it on.
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		MobileAds.Fill = false;
		// The SDK's resources file lives on disk in persistentDataPath, outside PlayerPrefs, so it
		// has to be deleted separately.
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>An objective's prefab, its parts blank, as the mission's asset names it: its name, XP, and the inspector's completion call.</summary>
	internal static ObjectiveData Objective<T>(bool optional, params object[] fieldValues) where T : Objective
	{
		// Scenes.Add<T>() creates a bare component of type T, and that component serves as the
		// prefab.
		return Objective(Scenes.Add<T>(), optional, fieldValues);
	}

	/// <summary>An objective's prefab as the mission's asset names it: its name, XP, and the inspector's completion call.</summary>
	internal static ObjectiveData Objective(Objective prefab, bool optional, params object[] fieldValues)
	{
		// Defaults are set first and fieldValues afterwards, so a caller's name/value pairs
		// override them. The base XP of 100 is the value that StartGame's easy-mode curve doubles
		// to 200.
		Inspector.Set(prefab, "objectiveGeneralData", new ObjectiveGeneralData { ObjectiveName = prefab.GetType().Name, BaseObjectiveExp = 100 }, "objectiveCompletedCallback", new UnityEngine.Events.UnityEvent(), "linkedStateObjects", new GameObject[0]);
		Inspector.Set(prefab, fieldValues);
		((UnityEngine.Events.UnityEvent)Inspector.Get(prefab, "objectiveCompletedCallback")).AddPersistentListener(prefab, "StandardEndObjectiveCallback");
		var asset = ScriptableObject.CreateInstance<ObjectiveDataAsset>();
		asset.MainPrefab = prefab.gameObject;
		asset.IsOptional = optional;
		return new ObjectiveData { ObjectiveDataAsset = asset };
	}

	/// <summary>A profile past the tutorial with the gems.</summary>
	internal static void StartGame(int gems)
	{
		// The current MobileAds.Fill value is passed on here, so a test must set Fill before
		// calling StartGame.
		GameData gameData = ChestJobsTests.StartGame(MobileAds.Fill);
		Scenes.Add<SwrveComponent>();
		Scenes.Add<PoolManager>();
		Scenes.Add<WeaponConfig>();
		Scenes.Add<ColorConfig>();
		// A flat curve at 2 doubles objective XP: an objective with 100 base XP is recorded as
		// 200.
		gameData.getCampaign().EasyModeMultipliers.ObjectiveExpMultiplier = new AnimationCurve(new Keyframe(0, 2));
		// The amount is the difference from the current balance. For example, a profile holding 30
		// gems with a target of 50 gets 20 added.
		gameData.addGems(gems - gameData.getGems(), "Test");
	}

	/// <summary>The level of the mission (its objectives, each child after its parent), as the Game scene builds it.</summary>
	internal static LevelController Level(ObjectiveData[] objectives, params (int parent, int child)[] dependencies)
	{
		return Level(objectives, new StarCondition[0], dependencies);
	}

	/// <summary>The level of the mission with its star conditions, shown by the scene's objectives' tracker.</summary>
	internal static LevelController Level(ObjectiveData[] objectives, StarCondition[] stars, params (int parent, int child)[] dependencies)
	{
		GameData gameData = GameData.Instance;
		var mission = ScriptableObject.CreateInstance<Mission>();
		mission.ObjectivesData.AddRange(objectives);
		mission.StarsConditionsList.AddRange(stars);
		// Each tuple becomes an ObjectiveDependency whose ParentIndex and ChildIndex are indexes
		// into objectives.
		foreach (var d in dependencies)
			mission.ObjectivesDependencies.Add(new ObjectiveDependency { ParentIndex = d.parent, ChildIndex = d.child });
		// The mission is stored for level index 0 before the scene is built. Tests later read the
		// instantiated objectives back through GetCurrentMission.
		gameData.setSessionDataForLevel(0, mission);
		Scenes.Build("Game");
		// Two steps let the scene's components start before LevelController.Instance is returned.
		FrameLoop.Run(2);
		return LevelController.Instance;
	}

	/// <summary>An enemy that the spawner brings into the level, killed.</summary>
	internal static void KillEnemy()
	{
		var enemy = new GameObject("Enemy").AddComponent<HealthHandler>();
		// One step between creation and EnemySpawned lets the new HealthHandler initialise before
		// the spawner records it. The final Step lets anything listening for the kill react.
		FrameLoop.Step();
		SpawnerUtils.EnemySpawned(enemy.gameObject);
		enemy.kill();
		FrameLoop.Step();
	}

	[Fact]
	public void AnOptionalObjectiveRecordsItsXpAndLeavesTheLevelRunning()
	{
		StartGame(0);
		// The mandatory objective needs 2 kills and the optional one needs 1, so the first kill
		// completes only the optional objective.
		LevelController level = Level(new[] { Objective<KillXEnemies>(false, "enemiesToKill", 2), Objective<KillXEnemies>(true, "enemiesToKill", 1) });
		KillEnemy();
		FrameLoop.Run(60);
		Assert.True(GameData.Instance.GetCurrentMission().ObjectivesData[1].Objective.IsObjectiveCompleted);
		// 200 is the base 100 XP doubled by the easy-mode curve, and it counts only as optional
		// XP.
		Assert.Equal(200, GameData.Instance.getSessionOptionalObjectivesXp());
		Assert.Equal(0, GameData.Instance.getSessionMandatoryObjectivesXp());
		Assert.True(level.gameRunning);

		KillEnemy();
		FrameLoop.Run(60);
		// The second kill completes the mandatory objective, which stops the game and records
		// success.
		Assert.False(level.gameRunning);
		Assert.Equal(LevelEndState.STATE_SUCCESS, GameData.Instance.getReturningFromLevelState());
	}

	internal static StarCondition Star<T>(string param = "") where T : StarConditionScript
	{
		return new StarCondition { StarConditionScript = ScriptableObject.CreateInstance<T>(), StarConditionParam = param };
	}

	/// <summary>A mission of one kill with the star conditions won, something done in it before the kill, and its results shown.</summary>
	static ResultsScreenHandler Won(System.Action during, params StarCondition[] stars)
	{
		LevelController level = Level(new[] { Objective<KillXEnemies>(false, "enemiesToKill", 1) }, stars);
		during();
		KillEnemy();
		// 400 steps give the level time to end and the results screen time to appear.
		FrameLoop.Run(400);
		level.resultsScreen.doubleCoinsInfo.AddComponent<UnityEngine.UI.Text>();
		return level.resultsScreen;
	}

	[Theory]
	[InlineData(true, 2)]
	[InlineData(false, 1)]
	public void MultiplyingTheCoinsPaysThemAgainOnlyAfterARewardedAd(bool adsFill, int times)
	{
		// When ads fill, the mandatory-objective coins are paid twice: once at the win and again
		// after the rewarded ad. Without fill the second payment never comes, so times is 1.
		MobileAds.Fill = adsFill;
		StartGame(0);
		int coins = GameData.Instance.getCoins();
		ResultsScreenHandler results = Won(() => { });

		// Five steps after asking for the multiply give the ad's callback time to pay out.
		results.multiplyCoinsPressed(2);
		FrameLoop.Run(5);

		Assert.Equal(coins + times * GameData.Instance.getSessionMandatoryObjectivesCoins(), GameData.Instance.getCoins());
	}

	[Fact]
	public void ContinueOpensTheChestPanelWithTheMissionsChest()
	{
		StartGame(0);
		TokenCurrencyChest chest = ChestJobsTests.Chest(1, 1, 0, 0);
		ResultsScreenHandler results = Won(() => { });
		// The results screen's panel and chest are replaced, so continuing opens this test's panel
		// holding exactly this chest.
		results.chestOpeningPanel = ChestJobsTests.ChestPanel(null);
		results.passiveTokensChest = chest;
		GameData.Instance.getTrophies().DontLetRobotDie = ScriptableObject.CreateInstance<Trophy>();

		results.continuePressed();
		FrameLoop.Step();

		// Continuing hides the results screen and opens the chest panel with the single chest.
		Assert.False(results.gameObject.activeSelf);
		Assert.True(results.chestOpeningPanel.gameObject.activeSelf);
		Assert.Equal(new[] { chest }, results.chestOpeningPanel.ChestsConfigs);
	}

	/// <summary>A person to escort: its walker, its body with health, its animator and what enemies aim at.</summary>
	internal static ObjectiveData Escort()
	{
		var escort = Scenes.Add<Escort>();
		// The NavMeshAgent sits on the objective itself. The Person child carries the health that
		// AFailedObjectiveEndsTheLevelInFailure kills to fail the escort.
		escort.gameObject.AddComponent<UnityEngine.AI.NavMeshAgent>();
		var person = new GameObject("Person", typeof(Animator), typeof(HealthHandler), typeof(AttackTarget));
		person.transform.SetParent(escort.transform, false);
		return Objective(escort, false, "areaSpecificData", new AreaSpecificData { AreaRadius = 5 });
	}

	[Fact]
	public void AFailedObjectiveEndsTheLevelInFailure()
	{
		StartGame(0);
		LevelController level = Level(new[] { Escort() });
		Objective escort = GameData.Instance.GetCurrentMission().ObjectivesData[0].Objective;
		Assert.True(escort.IsObjectiveActive);

		escort.GetComponentInChildren<HealthHandler>().kill();
		// 150 steps let the failure reach the results screen, which shows the failure screen and
		// not the victory panel.
		FrameLoop.Run(150);

		Assert.True(escort.IsObjectiveFailed);
		Assert.False(level.gameRunning);
		Assert.True(level.resultsScreen.failureScreen.gameObject.activeSelf);
		Assert.False(level.resultsScreen.victoryPanel.activeSelf);
		Assert.Equal(LevelEndState.STATE_FAILED, GameData.Instance.getReturningFromLevelState());
	}

	/// <summary>The level of a mission with one objective to kill many, its player killed, and its failure screen shown.</summary>
	static FailureScreenHandler PlayerKilled(int gems)
	{
		StartGame(gems);
		LevelController level = Level(new[] { Objective<KillXEnemies>(false, "enemiesToKill", 10) });
		// A single 1000-damage hit from a Grenade source lands on the player. With 10 kills
		// required, the objective cannot finish before the player dies.
		level.player.GetComponent<HealthHandler>().getHit(Vector3.zero, 1000, DamageType.TYPE_DEFAULT, null, true, "Grenade");
		FrameLoop.Run(150);
		return level.resultsScreen.failureScreen;
	}

	[Theory]
	[InlineData(true, "Game")]
	[InlineData(false, "MainMenu")]
	public void TheFailureScreenRestartsTheMissionOrGoesToTheMenu(bool restart, string scene)
	{
		FailureScreenHandler failure = PlayerKilled(0);

		// restartMission leads to the Game scene and continuePressed to MainMenu. 200 steps let
		// the scene load finish before the active scene is read.
		if (restart) failure.restartMission();
		else failure.continuePressed();
		FrameLoop.Run(200);

		Assert.Equal(scene, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TheBackButtonPausesTheGameUnlessAPopupTakesIt(bool popupOpen)
	{
		StartGame(0);
		LevelController level = Level(new[] { Objective<KillXEnemies>(false, "enemiesToKill", 10) });
		// The pause screen gets the level and an empty hide list before Escape is pressed.
		level.pauseScreen.controller = level;
		level.pauseScreen.objectsToHide = new System.Collections.Generic.List<GameObject>();
		FrameLoop.Step();
		bool closed = false;
		if (popupOpen)
			GameData.Instance.setAndroidBackButtonAction(() => closed = true);

		Input.PressKey(KeyCode.Escape);
		FrameLoop.Step();

		Assert.Equal(popupOpen, closed);
		Assert.Equal(!popupOpen, level.pauseScreen.isPaused());
		Assert.Equal(popupOpen ? 1f : 0f, Time.timeScale);
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void TheWaveClearedPanelShowsItsRewardUnlessAlreadyWonThenHidesItself(bool alreadyWon)
	{
		StartGame(0);
		var panel = new GameObject("WaveCleared", typeof(CanvasGroup));
		// The panel starts inactive and is activated only after the handler's texts, particles and
		// gem icon are assigned.
		panel.SetActive(false);
		WaveClearedPanelHandler handler = Scenes.Add<WaveClearedPanelHandler>(panel);
		handler.RewardAmountTexts = new[] { Scenes.Add<UnityEngine.UI.Text>() };
		handler.Particles = new[] { Scenes.Add<ParticleSystem>() };
		handler.Particles[0].Play();
		handler.rewardIconGems = new Sprite();
		panel.SetActive(true);
		// With alreadyWon the reward row is hidden and the icon sprite stays null. Otherwise the 5
		// gems show as "x5" next to the gem sprite.
		handler.SetReward(RewardType.REWARD_GEMS, 5, null, alreadyWon);
		FrameLoop.Run(30);
		Assert.Equal(!alreadyWon, handler.Reward.activeSelf && handler.RewardIcon.gameObject.activeSelf);
		Assert.Equal(alreadyWon ? null : handler.rewardIconGems, handler.RewardIcon.sprite);
		if (!alreadyWon)
			Assert.Equal("x5", handler.RewardAmountTexts[0].text);
		// After 30 steps the panel is fully visible at alpha 1.
		Assert.Equal(1f, panel.GetComponent<CanvasGroup>().alpha);

		// After 90 steps the particles have stopped but the panel is still up. By 190 steps the
		// panel has deactivated itself.
		FrameLoop.Run(60);
		Assert.False(handler.Particles[0].isPlaying);
		Assert.True(panel.activeSelf);
		FrameLoop.Run(100);
		Assert.False(panel.activeSelf);
	}
}
