using System.IO;
using System.Linq;
using System.Reflection;
using Game.Tests;
using Play;
using SwrveUnity;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// The map jobs: a level laid out from a seed, the level's registry of objects, the dressing components.
public class MapJobsTests : System.IDisposable
{
	/// <summary>The next tests start with no saved profile.</summary>
	public void Dispose()
	{
		FrameLoop.Reset();
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		File.Delete(Path.Combine(Application.persistentDataPath, SwrveSDK.ResourcesFile));
	}

	/// <summary>The Game scene of a mission with two objectives, its map laid out from the session's seed (the level's index).</summary>
	static MapGenerator Map(int seed)
	{
		MissionJobsTests.StartGame(0);
		var mission = ScriptableObject.CreateInstance<Mission>();
		mission.ObjectivesData.Add(MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1));
		mission.ObjectivesData.Add(MissionJobsTests.Objective<KillXEnemies>(false, "enemiesToKill", 1));
		GameData.Instance.setSessionDataForLevel(seed, mission);
		typeof(Scenes).GetMethod("Game", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		FrameLoop.Run(2);
		return Object.FindObjectOfType<MapGenerator>();
	}

	/// <summary>Each placeholder of the map with its container and place.</summary>
	static System.Collections.Generic.List<string> Layout(MapGenerator map)
	{
		return map.GetComponentsInChildren<Transform>().Select(t => t.parent?.name + "/" + t.name + " " + t.position).ToList();
	}

	[Fact]
	public void ASeedLaysOutTheLevelAndPlacesThePlayerAndObjectivesOnFreeTiles()
	{
		MapGenerator map = Map(3);
		string[] containers = { "RoadsContainer", "WaterContainer", "BridgesContainer", "BuildingsContainer", "RoadDetailsContainer", "WallsContainer", "MainCollidersContainer" };
		Assert.All(containers, c => Assert.True(map.transform.Find(c).childCount > 0, c));
		Assert.Contains(map.transform.Find("RoadDetailsContainer").Cast<Transform>(), t => t.name == "SidewalkDecoration(Clone)");
		NavMeshSurface navMesh = map.GetComponentInChildren<NavMeshSurface>();
		Assert.Equal(0, navMesh.layerMask & (1 << LayerMask.NameToLayer("Player")));

		// the player and each objective stand on their own tile, on land; the objectives on a sidewalk, with no building, car or decoration on them
		var mapData = (int[,])Inspector.Get(map, "mapData");
		var objectives = GameData.Instance.GetCurrentMission().ObjectivesData.Select(o => o.ObjectiveGameObject.transform.position).ToList();
		var spots = objectives.Prepend(LevelController.Instance.player.transform.position).ToList();
		Assert.Equal(3, spots.Select(p => p / MapGenerator.CellSize).Distinct().Count());
		Assert.All(spots, p => Assert.NotEqual(2, mapData[(int)(p.x / MapGenerator.CellSize), (int)(p.z / MapGenerator.CellSize)]));
		Assert.All(objectives, p => Assert.Equal(1, mapData[(int)(p.x / MapGenerator.CellSize), (int)(p.z / MapGenerator.CellSize)]));
		var placed = map.transform.Find("BuildingsContainer").Cast<Transform>().Concat(map.transform.Find("RoadDetailsContainer").Cast<Transform>())
			.Where(t => t.name != "ApartmentContainer" && !t.name.StartsWith("RoadDivider") && !t.name.StartsWith("Pedestrian")).ToList();
		Assert.All(spots, p => Assert.DoesNotContain(placed, t => Vector3.Distance(t.position, p) < 3f));

		var layout = Layout(map);
		Assert.Equal(layout, Layout(Map(3)));
		Assert.NotEqual(layout, Layout(Map(4)));
	}
}
