/*
 * Places water surfaces on a coarse grid of 6 by 6 tile cells, so each cell is 30 world units. A
 * cell gets one water prefab if any of its tiles has bit 2 set in mapData.
 */
using UnityEngine;

public class MapGeneratorWaterPlacer
{
    public void PlaceTiles(MapGeneratorPrefabs prefabs, int[,] mapData, Transform parent)
    {
        int gridSize = 6; // in tiles

        // We use additional level 2x larger grid for water, so lets pre-generate it
        bool[,] waterPositionsGridSize_x2 = new bool[Mathf.CeilToInt((float) mapData.GetLength(0) / gridSize),
            Mathf.CeilToInt((float) mapData.GetLength(1) / gridSize)];

        for (int x = 0; x < mapData.GetLength(0); x++)
        {
            for (int y = 0; y < mapData.GetLength(1); y++)
            {
                if ((mapData[x, y] & 2) != 0)
                    waterPositionsGridSize_x2[x / gridSize, y / gridSize] = true;
            }
        }

        // Centres each prefab in its cell: 15 units in, minus the half-tile shift of 2.5, and 4
        // units lower. Cell x = 3 lands at 12.5 + 90 = 102.5.
        Vector3 waterPlacementOffset = new Vector3(1f, 0f, 1f) * (5f * gridSize / 2.0f)
                                       - new Vector3(1f, 0f, 1f) * 2.5f
                                       + new Vector3(0f, -4f, 0f);

        GameObject container = new GameObject("WaterContainer");
        container.transform.parent = parent;

        // Spawn water
        for (int x = 0; x < waterPositionsGridSize_x2.GetLength(0); x++)
        {
            for (int y = 0; y < waterPositionsGridSize_x2.GetLength(1); y++)
            {
                if (waterPositionsGridSize_x2[x, y])
                    GameObject.Instantiate(prefabs.WaterSurfacePrefab, waterPlacementOffset + new Vector3(x, 0, y) * (5f * gridSize),
                        Quaternion.identity, container.transform);
            }
        }
    }
}
