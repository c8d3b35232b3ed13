using System;
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorObjectivesPlacer
{
	public void PlaceTiles(int[,] mapData, bool[,] blockedTiles, int randomSeed)
	{
		// Without a GameData instance, nothing is placed and the player is left untouched.
		if (GameData.Instance)
		{
			UnityEngine.Random.InitState(randomSeed);

			Mission currentMission = GameData.Instance.GetCurrentMission();
			if (currentMission == null)
			{
				// With no current mission, the campaign's first mission is set, then read back
				// below.
				GameData.Instance.setSessionDataForLevel(0, GameData.Instance.getCampaign().GetFirstMission(), null);
			}

			currentMission = GameData.Instance.GetCurrentMission();
			var objectivesData = currentMission.ObjectivesData;
			for (int i = 0; i < objectivesData.Count; i++)
			{
				// create objective object here if it is not specified in configuration file
				if (objectivesData[i].ObjectiveGameObject == null)
				{
					objectivesData[i].CreateObjective();
				}
			}

			// Index 0 is the player spawn, followed by objective points in objective order.
			List<Vector2Int> spawnMarkers = findAndMarkMissionKeyPoints(mapData, blockedTiles, currentMission);
			GameObject player = LevelController.Instance.player;
			player.transform.position = new Vector3(spawnMarkers[0].x * 5, 0, spawnMarkers[0].y * 5);
			player.SetActive(true);
			player.AddComponent<ParachuteLandingAnimationHandler>();

			// Starts at 1 to skip the player spawn. Each objective's game object count must not
			// exceed its required place count, or later objects take the wrong point or run past
			// the list.
			int objectiveMarkerIdx = 1;
			// place objectives gameobjects on the locations we found out before
			for (int i = 0; i < objectivesData.Count; i++)
			{
				foreach (var obj in objectivesData[i].Objective.GetObjectiveGameObjects())
				{
					obj.transform.position = new Vector3(spawnMarkers[objectiveMarkerIdx].x * 5, 0, spawnMarkers[objectiveMarkerIdx].y * 5);
					objectiveMarkerIdx++;
				}
			}
		}
	}

	// returns a list of spawn points
	private List<Vector2Int> findAndMarkMissionKeyPoints(int[,] mapData, bool[,] blockedTiles, Mission mission)
	{
		List<ObjectiveData> objectivesData = mission.ObjectivesData;
		List<Vector2Int> spawnPoints = new List<Vector2Int>();
		// We have to ensure that objectives spawn points don't coincide with those already placed
		// in the map generation phase (spawner objects for buildings and plaza lamps), therefore
		// we create this additional "grid"
		bool[,] blockedObjectivesTiles = new bool[mapData.GetLength(0), mapData.GetLength(1)];

		Vector2Int playerSpawnPoint = mission.PlayerGridSpawnPoint;

		// (0,0) means "not configured", so the grid origin can never be a configured player spawn.
		if (mission.PlayerGridSpawnPoint.x == 0 && mission.PlayerGridSpawnPoint.y == 0)
		{
			playerSpawnPoint = findRandomSpawnPoint(mapData, blockedTiles, blockedObjectivesTiles, false, 1);
		}

		markSpawnPoint(mapData, blockedTiles, blockedObjectivesTiles, playerSpawnPoint);
		spawnPoints.Add(playerSpawnPoint);

		bool useManualObjectivesSpawnPoints = true;

		int requiredSpawnPoints = mission.GetRequiredSpawnPoints();
		// this is actually an implicit requirement for using predefined objective spawn locations
		if (mission.ObjectivesGridSpawnPoints.Length > 0 && requiredSpawnPoints != mission.ObjectivesGridSpawnPoints.Length)
		{
			useManualObjectivesSpawnPoints = false;
			Debug.LogError("Wrong amount of objectives spawn points defined in configuration");
		}
		// this is the way the game is told it should look for the spawn points of the objectives randomly
		// actual contract configuration file must specify empty list of objectives spawn points in this case
		if (mission.ObjectivesGridSpawnPoints.Length == 0)
		{
			useManualObjectivesSpawnPoints = false;
		}

		// markerIdx is a counter for the spawn points we find and mark
		int markerIdx = 0;
		// for all the required spawn points (based on the contract requirements - how many objectives it has)
		for (int o = 0; o < objectivesData.Count; o++)
		{
			for (int k = 0; k < objectivesData[o].Objective.GetRequiredPlacesCount(); k++)
			{
				// either use the spawn points from configuration, if they are there
				// or find a random spawn point
				Vector2Int spawnPoint = useManualObjectivesSpawnPoints
					? mission.ObjectivesGridSpawnPoints[markerIdx]
					: findRandomSpawnPoint(mapData, blockedTiles, blockedObjectivesTiles, true, 1);

				// Advances in random mode too, where it is not read.
				markerIdx++;
				// mark the floor near the spawn point as blocked
				markSpawnPoint(mapData, blockedTiles, blockedObjectivesTiles, spawnPoint);
				spawnPoints.Add(spawnPoint);
			}
		}

		return spawnPoints;
	}

	private void markSpawnPoint(int[,] mapData, bool[,] blockedTiles,
		bool[,] blockedObjectiveTiles, Vector2Int spawnPoint)
	{
		// Radius 1 blocks a 3x3 square for other map objects; radius 3 blocks 7x7 in the objective
		// grid, which keeps spawn points apart.
		const int REGULAR_SPAWN_MARKER_BLOCKED_RADIUS = 1;
		const int OBJECTIVE_SPAWN_MARKER_BLOCKED_RADIUS = 3;
		// mark tiles near the spawn point as blocked - this way we won't place any objects on top of these points accidentally
		markBlockedTilesAroundSpawnPoint(mapData, blockedTiles, spawnPoint.x,
			spawnPoint.y, REGULAR_SPAWN_MARKER_BLOCKED_RADIUS);
		markBlockedTilesAroundSpawnPoint(mapData, blockedObjectiveTiles, spawnPoint.x,
			spawnPoint.y, OBJECTIVE_SPAWN_MARKER_BLOCKED_RADIUS);
	}

	private Vector2Int findRandomSpawnPoint(int[,] mapData, bool[,] blockedTiles, bool[,] blockedObjectiveTiles,
		bool onlyPlazaTile, int size)
	{
		// Candidates stay 9 tiles away from every edge; a map narrower than 19 tiles on an axis
		// yields none. With no candidate, indexing the empty list throws.
		const int OFFSET = 9;

		List<Vector2Int> possibleSpawnPoints = new List<Vector2Int>();
		for (int i = OFFSET; i < mapData.GetLength(0) - OFFSET; i++)
		{
			for (int j = OFFSET; j < mapData.GetLength(1) - OFFSET; j++)
			{
				// This checks whether the potential spawnpoints are blocked
				if (isValidSpawnPoint(mapData, blockedTiles, blockedObjectiveTiles, i, j, onlyPlazaTile, size))
				{
					possibleSpawnPoints.Add(new Vector2Int(i, j));
				}
			}
		}

		// Pick a random point from all valid spawn points
		Vector2Int randomSpawnPoint = possibleSpawnPoints[UnityEngine.Random.Range(0, possibleSpawnPoints.Count)];
		return randomSpawnPoint;
	}

	// We only spawn objectives if the spawn point and the area around it is free of other objects
	private bool isValidSpawnPoint(int[,] mapData, bool[,] blockedTiles, bool[,] blockedObjectiveTiles,
		int x, int y, bool onlyPlazaTile, int size)
	{
		// Checks a (size+2)-wide square, which is 3x3 for size 1. There is no bounds check; OFFSET
		// keeps the square inside the map.
		for (int i = -1; i < size + 1; i++)
		{
			for (int j = -1; j < size + 1; j++)
			{
				if (blockedTiles[x + i, y + j] || blockedObjectiveTiles[x + i, y + j])
				{
					return false;
				}

				if (onlyPlazaTile)
				{
					if (mapData[x + i, y + j] == 2
					    || mapData[x + i, y + j] == 4)
					{
						return false;
					}
				}
				else
				{
					if (mapData[x + i, y + j] == 2)
					{
						return false;
					}
				}
			}
		}

		return true;
	}

	private void markBlockedTilesAroundSpawnPoint(int[,] mapData, bool[,] blockedObjectiveTiles, int x, int y, int width)
	{
		// Inclusive square of side 2*width+1, clipped to the map.
		for (int i = x - width; i <= x + width; i++)
		{
			for (int j = y - width; j <= y + width; j++)
			{
				if (!MathUtils.IsOutOfBounds(new Vector2Int(i, j), mapData))
				{
					blockedObjectiveTiles[i, j] = true;
				}
			}
		}
	}
}
