using UnityEngine;

public partial class MapGeneratorRoadDetailsPlacer
{
    // A decoration stands on a free sidewalk tile that borders a free road on exactly one side; it faces that road.
    private bool canPlaceSidewalkDecoration(int[,] mapData, int x, int y, bool[,] occupiedTiles, bool[,] blockedTiles, Vector2Int[] directions, out Vector2Int decorationDirection)
    {
        decorationDirection = Vector2Int.zero;

        if (mapData[x, y] != 1 || occupiedTiles[x, y] || blockedTiles[x, y])
        {
            return false;
        }

        int roadSides = 0;
        for (int i = 0; i < directions.Length; i++)
        {
            Vector2Int neighbour = new Vector2Int(x, y) + directions[i];
            if (MathUtils.IsOutOfBounds(neighbour, mapData) || mapData[neighbour.x, neighbour.y] != 4)
            {
                continue;
            }

            if (occupiedTiles[neighbour.x, neighbour.y])
            {
                return false;
            }

            roadSides++;
            decorationDirection = directions[i];
        }

        return roadSides == 1;
    }
}
