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
		Scenes.Build("Game");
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

	/// <summary>A unit of the side at the place, with its target priority when it has one; it registers itself in the level as it starts.</summary>
	static GameObject Unit(HealthType side, float x, int? priority = null)
	{
		var unit = new GameObject(side + " " + x).AddComponent<HealthHandler>();
		unit.type = side;
		unit.healthBase = 100f;
		unit.transform.position = new Vector3(x, 0f, 1f);
		if (priority.HasValue) unit.gameObject.AddComponent<AttackTarget>().defaultPriority = priority.Value;
		return unit.gameObject;
	}

	[Fact]
	public void TheLevelFindsItsUnitsByAreaAndTheTargetByPriorityLessDistance()
	{
		MenuJobsTests.Loading();
		LevelInfo level = new GameObject("LevelInfo").AddComponent<LevelInfo>();
		FrameLoop.Step();
		GameObject near = Unit(HealthType.TYPE_HOSTILE, 3f), far = Unit(HealthType.TYPE_HOSTILE, 10f, 20), friend = Unit(HealthType.TYPE_FRIENDLY, 1f);
		GameObject ignored = Unit(HealthType.TYPE_HOSTILE, 2f, -1);
		FrameLoop.Step();

		Assert.Equal(new[] { near, friend, ignored }, level.getObjectsInArea(Vector3.zero, 5f).Select(o => o.obj));
		Assert.Same(far, level.findClosestPriorityAdjusted(Vector3.zero, HealthType.TYPE_HOSTILE));
		Assert.Same(near, level.findClosestPriorityAdjusted(Vector3.zero, false, HealthType.TYPE_HOSTILE, 8f));
		Assert.Same(friend, level.findClosestPriorityAdjusted(Vector3.zero, HealthType.TYPE_FRIENDLY));

		// a hidden unit is not found, a destroyed one leaves the registry
		far.SetActive(false);
		Object.Destroy(near);
		FrameLoop.Step();
		Assert.Null(level.findClosestPriorityAdjusted(Vector3.zero, HealthType.TYPE_HOSTILE));
		Assert.Equal(new[] { friend, ignored }, level.getObjectsInArea(Vector3.zero, 50f).Select(o => o.obj));
	}

	/// <summary>Prefabs picked by weight; a null prefab is a weighted empty slot.</summary>
	static WeightedFrequencyPrefabsContainer Weighted(params GameObject[] prefabs)
	{
		var container = new WeightedFrequencyPrefabsContainer { WeightedFrequencyPrefabs = prefabs.Select(p => new WeightedFrequencyPrefab { Prefab = p, Frequency = 1f }).ToList() };
		container.Initialize();
		return container;
	}

	[Fact]
	public void ABrushPlacesItsTileWhereItsPatternMatchesTurnedToFitAndSkipsReplacedTiles()
	{
		FrameLoop.Reset();
		var pattern = ScriptableObject.CreateInstance<MapGeneratorBrushPattern>();
		pattern.TileRules[7] = TileRule.Match; // a road on the tile's +x side
		typeof(MapGeneratorBrushPattern).GetMethod("OnEnable", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pattern, null);
		var brush = ScriptableObject.CreateInstance<MapGeneratorBrush>();
		brush.BrushPrefabsPatterns.Add(new BrushPrefabsPattern { Pattern = pattern, PrefabsContainer = Weighted(new GameObject("Curb")) });
		// sidewalks on both sides of a road running along y
		var mapData = new int[5, 3];
		for (int x = 0; x < 5; x++) for (int y = 0; y < 3; y++) mapData[x, y] = x == 2 ? 4 : 1;
		var replaced = new bool[5, 3];
		replaced[1, 1] = true;

		GameObject[,] tiles = new MapGeneratorTileBrushPlacer(1, 4, brush).ApplyBrush(mapData, replaced, new GameObject("SidewalkContainer").transform);
		var placed = Enumerable.Range(0, 15).Where(i => tiles[i / 3, i % 3] != null).Select(i => (i / 3, i % 3));
		Assert.Equal(new[] { (1, 0), (1, 2), (3, 0), (3, 1), (3, 2) }, placed);
		Assert.Equal(new Vector3(15f, 0f, 5f), tiles[3, 1].transform.position);
		Assert.Equal(180f, Quaternion.Angle(tiles[1, 0].transform.rotation, tiles[3, 0].transform.rotation), 3);
		Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, tiles[1, 0].transform.rotation), 3); // the road on the pattern's own side: not turned
	}

	[Fact]
	public void ADecorationSpawnerPlacesOneOfItsPrefabsOrNothingForAnEmptySlot()
	{
		FrameLoop.Reset();
		Random.InitState(1);
		var rock = new GameObject("Rock");
		var spawners = Enumerable.Range(0, 20).Select(i => Inspector.Add<RandomDecorationSpawner>("Spot" + i, "Prefabs", Weighted(rock, null))).ToList();
		FrameLoop.Step();
		Assert.InRange(spawners.Count(s => s.transform.childCount == 1), 1, 19);
		Assert.All(spawners.Where(s => s.transform.childCount > 0), s => Assert.Equal("Rock(Clone)", s.transform.GetChild(0).name));
	}
}
