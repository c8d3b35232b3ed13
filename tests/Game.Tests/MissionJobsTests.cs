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
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		MobileAds.Fill = false;
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>An objective's prefab as the mission's asset names it: its name, XP, and the inspector's completion call.</summary>
	internal static ObjectiveData Objective<T>(bool optional, params object[] fieldValues) where T : Objective
	{
		var prefab = new GameObject(typeof(T).Name).AddComponent<T>();
		Inspector.Set(prefab, "objectiveGeneralData", new ObjectiveGeneralData { ObjectiveName = typeof(T).Name, BaseObjectiveExp = 100 }, "objectiveCompletedCallback", new UnityEngine.Events.UnityEvent(), "linkedStateObjects", new GameObject[0]);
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
		GameData gameData = ChestJobsTests.StartGame(MobileAds.Fill);
		Scenes.Add<SwrveComponent>();
		Scenes.Add<PoolManager>();
		gameData.getCampaign().EasyModeMultipliers.ObjectiveExpMultiplier = new AnimationCurve(new Keyframe(0, 2));
		gameData.addGems(gems - gameData.getGems(), "Test");
	}

	/// <summary>The level of the mission (its objectives, each child after its parent), as the Game scene builds it.</summary>
	internal static LevelController Level(ObjectiveData[] objectives, params (int parent, int child)[] dependencies)
	{
		GameData gameData = GameData.Instance;
		var mission = ScriptableObject.CreateInstance<Mission>();
		mission.ObjectivesData.AddRange(objectives);
		foreach (var d in dependencies)
			mission.ObjectivesDependencies.Add(new ObjectiveDependency { ParentIndex = d.parent, ChildIndex = d.child });
		gameData.setSessionDataForLevel(0, mission);
		typeof(Scenes).GetMethod("Game", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		FrameLoop.Run(2);
		return LevelController.Instance;
	}

	/// <summary>An enemy that the spawner brings into the level, killed.</summary>
	internal static void KillEnemy()
	{
		var enemy = new GameObject("Enemy").AddComponent<HealthHandler>();
		FrameLoop.Step();
		SpawnerUtils.EnemySpawned(enemy.gameObject);
		enemy.kill();
		FrameLoop.Step();
	}

	[Fact]
	public void ObjectivesStartAfterTheirParentsAndCompletingThemWinsTheLevel()
	{
		StartGame(0);
		LevelController level = Level(new[] { Objective<KillXEnemies>(false, "enemiesToKill", 1), Objective<KillXEnemies>(false, "enemiesToKill", 2) }, (0, 1));
		Mission mission = GameData.Instance.GetCurrentMission();
		Assert.True(mission.ObjectivesData[0].Objective.IsObjectiveActive);
		Assert.False(mission.ObjectivesData[1].Objective.IsObjectiveActive);

		KillEnemy();
		Assert.True(mission.ObjectivesData[0].Objective.IsObjectiveCompleted);
		Assert.True(mission.ObjectivesData[1].Objective.IsObjectiveActive);
		KillEnemy();
		KillEnemy();
		FrameLoop.Run(60);

		Assert.Equal(LevelEndState.STATE_SUCCESS, GameData.Instance.getReturningFromLevelState());
		Assert.True(level.resultsScreen.victoryPanel.activeSelf);
		Assert.Equal(400, GameData.Instance.getSessionMandatoryObjectivesXp());
		Assert.True(GameData.Instance.getSessionMandatoryObjectivesCoins() > 0);
	}
}
