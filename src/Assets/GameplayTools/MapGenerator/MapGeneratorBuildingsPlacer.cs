/*
 * Fills sidewalk plazas with buildings or apartment blocks, using a seeded random so the same seed
 * gives the same layout. The plaza tiles that are not replaced are collected, flood-filled into
 * connected plazas with bounding rectangles, and plazas one tile thick are dropped. Each remaining
 * plaza gets either buildings or apartments. The plazaTiles grid is the shared free-space map, and
 * every placement clears tiles from it. blockedTiles is written in place and marks the footprints
 * of placed buildings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapSidewalkPlaza
{
	public RectInt Bounds;
	/// <summary>
	/// Holds every tile of one 4-connected plaza; Bounds is the inclusive bounding rectangle
	/// computed from these tiles.
	/// </summary>
	public List<Vector2Int> TilePoints; 
}

public class MapGeneratorBuildingsPlacer
{
	private MapGeneratorPrefabs prefabs;

	private GameObject buildingsContainer;

	/// <summary>
	/// Holds the four orthogonal steps used by the flood fill, so diagonal tiles never join a
	/// plaza.
	/// </summary>
	private Vector2Int[] directions = new Vector2Int[4]
	{
		Vector2Int.up, Vector2Int.right, Vector2Int.down, Vector2Int.left
	};

	public void PlaceTiles(MapGeneratorPrefabs prefabs, int[,] mapData, bool[,] blockedTiles, bool[,] replacedTiles, int randomSeed, Transform parent)
	{
		UnityEngine.Random.InitState(randomSeed);
		buildingsContainer = new GameObject("BuildingsContainer");
		buildingsContainer.transform.parent = parent;

		this.prefabs = prefabs;

		List<Vector2Int> allPlazaTiles = new List<Vector2Int>();
		bool[,] plazaTiles = new bool[mapData.GetLength(0), mapData.GetLength(1)];
		for (int i = 0; i < mapData.GetLength(0); i++)
		{
			for (int j = 0; j < mapData.GetLength(1); j++)
			{
				if (MapGenerator.IsPlazaTile(mapData, blockedTiles, i, j) && !replacedTiles[i, j])
				{
					plazaTiles[i, j] = true;
					allPlazaTiles.Add(new Vector2Int(i, j));
				}
			}
		}

		// allPlazaTiles is emptied by this call, while plazaTiles stays intact because the flood
		// fill works on a copy.
		List<MapSidewalkPlaza> plazas = getAllPlazas(mapData, plazaTiles, allPlazaTiles);

		filterOutSmallPlazas(plazas);

		for (int k = 0; k < plazas.Count; k++)
		{
			// Plazas wider or taller than 8 tiles always get buildings; smaller ones get buildings
			// or apartments with even odds.
			if (plazas[k].Bounds.width > 8 || plazas[k].Bounds.height > 8 || UnityEngine.Random.Range(0f, 1f) > 0.5f)
			{
				placeBuildings(plazaTiles, mapData, blockedTiles, plazas[k]);
			}
			else
			{
				placeApartments(plazaTiles, mapData, blockedTiles, plazas[k]);
			}
		}

	}

	private void placeApartments(bool[,] plazaTiles, int[,] mapData, bool[,] blockedTiles, MapSidewalkPlaza plaza)
	{
		// Apartments use every free 2x2 corner at once; apartment placement does not call
		// markOccupiedTiles, so overlapping candidates simply rewrite the same cells.
		List<Vector2Int> possibleSpawnPoints = getPossibleSpawnPoints(plazaTiles, plaza, 2);

		GameObject apartmentContainer = new GameObject("ApartmentContainer");
		apartmentContainer.transform.SetParent(buildingsContainer.transform);

		// Uses a fresh grid that holds only the apartment cells marked 16, so the brush sees these
		// cells and nothing else.
		int[,] buildingTileMapData = new int[mapData.GetLength(0), mapData.GetLength(1)];

		for (int i = 0; i < possibleSpawnPoints.Count; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				for (int l = 0; l < 2; l++)
				{
					buildingTileMapData[possibleSpawnPoints[i].x + j, possibleSpawnPoints[i].y + l] = 16;
				}
			}
		}

		MapGeneratorBrush brush = UnityEngine.Random.Range(0f, 1f) > 0.5f ? prefabs.ApartmentsBrush : prefabs.TallApartmentsBrush;

		MapGeneratorTileBrushPlacer brushPlacer = new MapGeneratorTileBrushPlacer(16, 0, brush);
		GameObject[,] tiles = brushPlacer.ApplyBrush(buildingTileMapData, blockedTiles, apartmentContainer.transform);

		for (int i = 0; i < tiles.GetLength(0); i++)
		{
			for (int j = 0; j < tiles.GetLength(1); j++)
			{
				if (tiles[i, j] != null && tiles[i, j].GetComponentInChildren<AlphaFadeTrigger>() != null)
				{
					// A tile whose +x and +y neighbours also hold tiles gets a smaller
					// fade-trigger size; edge tiles on the array border keep the prefab value.
					if ((i + 1 < tiles.GetLength(0))
					    && (tiles[i + 1, j] != null)
					    && (j + 1 < tiles.GetLength(1))
					    && (tiles[i, j + 1] != null))
					{
						tiles[i, j].GetComponentInChildren<AlphaFadeTrigger>().overSizeModificator = -0.1f;
					}
				}
			}
		}
	}

	private void placeBuildings(bool[,] plazaTiles, int[,] mapData, bool[,] blockedTiles, MapSidewalkPlaza plaza)
	{
		int selectedBuildingsGroup = UnityEngine.Random.Range(0, prefabs.BuildingsGroups.Count);
		// Places the selected group and every group with a lower index, in descending index order;
		// each group fills only the plaza space the earlier groups left free.
		for (int i = selectedBuildingsGroup; i >= 0; i--)
		{		
			placeBuildingsOfSize(plazaTiles, mapData, blockedTiles, plaza, prefabs.BuildingsGroups[i]);
		}
	}

	private void placeBuildingsOfSize(bool[,] plazaTiles, int[,] mapData, bool[,] blockedTiles, MapSidewalkPlaza plaza, BuildingsGroup buildingGroup)
	{
		// Footprints are treated as square, and only Size.x gives the side length.
		int buildingSize = buildingGroup.Size.x;
		List<Vector2Int> possibleSpawnPoints = getPossibleSpawnPoints(plazaTiles, plaza, buildingSize);

		// Offsets the prefab to the centre of its footprint: for size 3 this is (2,2) * 0.5 * 5 =
		// 5 units from the corner tile's centre.
		Vector2 buildingPositionCenter = new Vector2(buildingSize-1, buildingSize-1) * 0.5f * 5f;

		// The loop ends because each placement clears the footprint from plazaTiles, and the
		// recomputed list can then no longer contain that corner.
		while (possibleSpawnPoints.Count > 0)
		{
			Vector2Int randomPossibleSpawnPoint = possibleSpawnPoints[UnityEngine.Random.Range(0, possibleSpawnPoints.Count)];
			GameObject building = buildingGroup.Prefabs[UnityEngine.Random.Range(0, buildingGroup.Prefabs.Count)];
			GameObject.Instantiate(building, new Vector3(randomPossibleSpawnPoint.x * 5f + buildingPositionCenter.x, 0, randomPossibleSpawnPoint.y * 5f + buildingPositionCenter.y), Quaternion.Euler(0, 90 * UnityEngine.Random.Range(0, 4), 0), buildingsContainer.transform);
			markOccupiedTiles(plazaTiles, mapData, blockedTiles, randomPossibleSpawnPoint, buildingSize);
			possibleSpawnPoints = getPossibleSpawnPoints(plazaTiles, plaza, buildingSize);
		}
	}

	private void markOccupiedTiles(bool[,] plazaTiles, int[,] mapData, bool[,] blockedTiles, Vector2Int position, int size)
	{
		// Clears a one-tile ring around the footprint as well, which keeps a gap between
		// buildings. For example, size 2 at (5,5) clears plaza tiles 4..7 on both axes but blocks
		// only 5..6.
		for (int i = -1; i < size + 1; i++)
		{
			for (int j = -1; j < size + 1; j++)
			{
				if (!MathUtils.IsOutOfBounds(new Vector2Int(i + position.x, j + position.y), mapData))
				{
					plazaTiles[i + position.x, j + position.y] = false;
					if (i > -1 && i < size && j > -1 && j < size)
					{
						blockedTiles[i + position.x, j + position.y] = true;
					}
				}

			}
		}
	}

	private List<Vector2Int> getPossibleSpawnPoints(bool[,] plazaTiles, MapSidewalkPlaza plaza, int size)
	{
		List<Vector2Int> possibleSpawnPoints = new List<Vector2Int>();

		// The loop limits keep the whole size-by-size square inside the plaza bounds, so
		// isPossibleBuildingSpawnPoint never reads past them.
		for (int i = 0; i < plaza.Bounds.width - size + 1; i++)
		{
			for (int j = 0; j < plaza.Bounds.height - size + 1; j++)
			{
				if (isPossibleBuildingSpawnPoint(plazaTiles, plaza.Bounds.position.x + i, plaza.Bounds.position.y + j, size))
				{
					// A plaza's bounding rectangle can cover tiles of another plaza, so the corner
					// tile must also belong to this plaza.
					if (plaza.TilePoints.Contains(new Vector2Int(plaza.Bounds.position.x + i, plaza.Bounds.position.y + j)))
					{
						possibleSpawnPoints.Add(new Vector2Int(plaza.Bounds.position.x + i, plaza.Bounds.position.y + j));
					}
				}
			}
		}

		return possibleSpawnPoints;
	}

	private bool isPossibleBuildingSpawnPoint(bool[,] plazaTiles, int x, int y, int size)
	{
		for (int i = 0; i < size; i++)
		{
			for (int j = 0; j < size; j++)
			{
				if (!plazaTiles[i + x, j + y])
				{
					return false;
				}
			}
		}
		return true;
	}

	private void filterOutSmallPlazas(List<MapSidewalkPlaza> plazas)
	{
		for (int i = plazas.Count - 1; i >= 0; i--)
		{
			// Iterating backwards lets RemoveAt work without skipping the element that shifts into
			// the freed index.
			if (plazas[i].Bounds.width == 1 || plazas[i].Bounds.height == 1)
			{
				plazas.RemoveAt(i);
			}
		}
	}

	private void calculatePlazaBounds(MapSidewalkPlaza plaza)
	{
		int minX = int.MaxValue;
		int minY = int.MaxValue;
		int maxX = int.MinValue;
		int maxY = int.MinValue;

		for (int i = 0; i < plaza.TilePoints.Count; i++)
		{
			if (plaza.TilePoints[i].x > maxX)
			{
				maxX = plaza.TilePoints[i].x;
			}
			if (plaza.TilePoints[i].y > maxY)
			{
				maxY = plaza.TilePoints[i].y; 
			}
			if (plaza.TilePoints[i].x < minX)
			{
				minX = plaza.TilePoints[i].x;
			}
			if (plaza.TilePoints[i].y < minY)
			{
				minY = plaza.TilePoints[i].y;
			}
		}

		// The bounds are inclusive, so one is added: tiles (3,4), (5,4) and (4,6) give
		// RectInt(3,4,3,3).
		plaza.Bounds = new RectInt(minX, minY, maxX - minX + 1, maxY - minY + 1);
	}

	List<MapSidewalkPlaza> getAllPlazas(int[,] mapData, bool[,] plazaTiles, List<Vector2Int> allPlazaTiles)
	{

		// deep copy
		bool[,] _plazaTiles = new bool[plazaTiles.GetLength(0), plazaTiles.GetLength(1)];
		// Array.Copy copies every element of a rectangular array with the same shape, so the flood
		// fill can clear tiles without changing the caller's grid.
		Array.Copy(plazaTiles, _plazaTiles, plazaTiles.Length);

		List<MapSidewalkPlaza> plazaPoints = new List<MapSidewalkPlaza>();

		// Each pass starts a flood fill at the first tile still listed; the fill removes every
		// tile it reaches, so the list shrinks on every pass.
		while (allPlazaTiles.Count > 0)
		{
			plazaPoints.Add(getPlazaFromPoint(mapData, _plazaTiles, allPlazaTiles, allPlazaTiles[0].x, allPlazaTiles[0].y));
		}
		return plazaPoints;
	}

	MapSidewalkPlaza getPlazaFromPoint(int[,] mapData, bool[,] plazaTiles, List<Vector2Int> allPlazaTiles, int x, int y)
	{
		MapSidewalkPlaza plaza = new MapSidewalkPlaza
		{
			TilePoints = new List<Vector2Int>()
		};
		addPointsToPlaza(mapData, plazaTiles, plaza, allPlazaTiles, x, y);

		calculatePlazaBounds(plaza);

		return plaza;

	}

	private void addPointsToPlaza(int[,] mapData, bool[,] availablePlazaTiles, MapSidewalkPlaza plaza, List<Vector2Int> allPlazaTiles, int x, int y)
	{
		plaza.TilePoints.Add(new Vector2Int(x,y));
		// The tile is marked as used before the recursion, so the fill never visits the same tile
		// twice.
		availablePlazaTiles[x, y] = false;
		// Remove finds the tile by value equality, which drops this tile from the list of fill
		// starts.
		allPlazaTiles.Remove(new Vector2Int(x, y));
		for (int i = 0; i < directions.Length; i++)
		{
			Vector2Int newPosition = new Vector2Int(x, y) + directions[i];
			if (!MathUtils.IsOutOfBounds(newPosition, mapData) && availablePlazaTiles[newPosition.x, newPosition.y])
			{
				addPointsToPlaza(mapData, availablePlazaTiles, plaza, allPlazaTiles, newPosition.x, newPosition.y);
			}
		}
	}
}
