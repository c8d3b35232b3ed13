/*
 * Builds the map border for a tile grid whose tiles are 5 world units apart. It marks a ring of
 * wall tiles four tiles in from every edge and draws them with the walls brush. It surrounds the
 * map with four box colliders that cover the outer margin, and adds edge gradients along the far x
 * and far z sides. blockedTiles is written through, so the caller sees the wall tiles as blocked.
 */
using UnityEngine;

public class MapGeneratorWallsPlacer
{
    private MapGeneratorPrefabs prefabs;

    public void PlaceTiles(MapGeneratorPrefabs prefabs, int[,] mapData, bool[,] blockedTiles, Transform parent)
    {
        this.prefabs = prefabs;

        int[,] wallsData = new int[mapData.GetLength(0), mapData.GetLength(1)];
        // Left all false and passed to the brush as its second grid.
        bool[,] boolEmpty = new bool[mapData.GetLength(0), mapData.GetLength(1)];

        int ignorePassageOnMapSize = 4; //ignore edge walls connecting to places invalid for walls on map

        // The loop covers the ring's rows at y = 4 and y = height - 5, and the next loop covers
        // its columns. Example: on a 40-wide map x runs from 4 to 35.
        for (int x = ignorePassageOnMapSize; x < mapData.GetLength(0) - ignorePassageOnMapSize; x++)
        {
            markWallTileIfValid(mapData, blockedTiles, wallsData, x, ignorePassageOnMapSize);
            markWallTileIfValid(mapData, blockedTiles, wallsData, x, mapData.GetLength(1) - ignorePassageOnMapSize - 1);
        }

        for (int y = ignorePassageOnMapSize; y < mapData.GetLength(1) - ignorePassageOnMapSize; y++)
        {
            markWallTileIfValid(mapData, blockedTiles, wallsData, ignorePassageOnMapSize, y);
            markWallTileIfValid(mapData, blockedTiles, wallsData, mapData.GetLength(0) - ignorePassageOnMapSize - 1, y);
        }

        GameObject wallsContainer = new GameObject("WallsContainer");
        wallsContainer.transform.parent = parent;

        MapGeneratorTileBrushPlacer wallsPlacer = new MapGeneratorTileBrushPlacer(16, 16, prefabs.WallsBrush);
        wallsPlacer.ApplyBrush(wallsData, boolEmpty, wallsContainer.transform);

        // Shifts by half a tile so tile centres, not corners, sit on multiples of 5.
        Vector3 offset = new Vector3(-2.5f, 0f, -2.5f);
        // Each side strip is 4.5 tiles wide (22.5 units) and spans the full map depth. Example: on
        // a 40 by 30 map the strips are 22.5 by 150, centred at x 11.25 and 188.75 before the
        // offset.
        Vector3 colliderSize = new Vector3((ignorePassageOnMapSize + 0.5f) * 5f, 1f, mapData.GetLength(1) * 5f);
        createMapEdgeCollider(wallsContainer.transform, offset, colliderSize, new Vector3(colliderSize.x * 0.5f, 0f, colliderSize.z * 0.5f));
        createMapEdgeCollider(wallsContainer.transform, offset, colliderSize, new Vector3(mapData.GetLength(0) * 5f - colliderSize.x * 0.5f, 0f, colliderSize.z * 0.5f));
        colliderSize = new Vector3(mapData.GetLength(0) * 5f, 1f, (ignorePassageOnMapSize + 0.5f) * 5f);
        createMapEdgeCollider(wallsContainer.transform, offset, colliderSize, new Vector3(colliderSize.x * 0.5f, 0f, colliderSize.z * 0.5f));
        createMapEdgeCollider(wallsContainer.transform, offset, colliderSize, new Vector3(colliderSize.x * 0.5f, 0f, mapData.GetLength(1) * 5f - colliderSize.z * 0.5f));

        GameObject gradient;

        gradient = GameObject.Instantiate(prefabs.MapEdgeGradientPrefab, wallsContainer.transform);
        // The gradient stands at the ring's far x column, lifted 5 units, and is turned 90 degrees
        // to run along z.
        gradient.transform.position = offset + new Vector3((mapData.GetLength(0) - ignorePassageOnMapSize) * 5f, 5f, mapData.GetLength(1) * 5f * 0.5f);
        gradient.transform.localScale = new Vector3(mapData.GetLength(1) * 5f, 10f, 1f);
        gradient.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);

        gradient = GameObject.Instantiate(prefabs.MapEdgeGradientPrefab, wallsContainer.transform);
        gradient.transform.position = offset + new Vector3(mapData.GetLength(0) * 5f * 0.5f, 5f, (mapData.GetLength(1) - ignorePassageOnMapSize) * 5f);
        gradient.transform.localScale = new Vector3(mapData.GetLength(0) * 5f, 10f, 1f);
    }

    private void createMapEdgeCollider(Transform parent, Vector3 origin, Vector3 boxColliderSize, Vector3 position)
    {
        GameObject collider = GameObject.Instantiate(prefabs.NavMeshModifierCollider, parent);

        BoxCollider boxCollider = collider.GetComponent<BoxCollider>();
        boxCollider.size = boxColliderSize;
        // A centre y of 0.5 with a height of 1 puts the box bottom at the collider object's
        // origin.
        boxCollider.center = new Vector3(0f, 0.5f, 0f);

        collider.transform.position = position + origin;
    }

    private void markWallTileIfValid(int[,] mapData, bool[,] blockedTiles, int[,] wallsData, int x, int y)
    {
        // Tiles with value 2 or already blocked are skipped. Others become wall value 16 and are
        // blocked.
        if (mapData[x, y] != 2 && !blockedTiles[x, y])
        {
            wallsData[x, y] = 16;
            blockedTiles[x, y] = true;
        }
    }
}
