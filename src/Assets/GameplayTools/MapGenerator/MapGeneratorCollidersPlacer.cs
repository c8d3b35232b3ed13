/*
 * Builds the map's collision: one box collider under the whole map, tagged "Floor" on the
 * "TerrainPlane" layer, plus a NavMeshModifierCollider instance on each tile of value 2 whose
 * in-bounds neighbours all hold 2. Tiles are 5 units wide and centred at multiples of 5.
 */
using UnityEngine;

public class MapGeneratorCollidersPlacer
{

	public void PlaceTiles(MapGeneratorPrefabs prefabs, int[,] mapData, Transform parent)
	{
		Vector2 mapSize = new Vector2(mapData.GetLength(0), mapData.GetLength(1)) * 5f;
		// Tile edges start at -2.5 on each axis. For a 40x30 map, the floor centre is (97.5, -25,
		// 72.5) and its size is 200x50x150, which puts the top face at y = 0.
		Vector2 mapCenter = (new Vector3(1, 1) * -5f/2.0f);
		GameObject mainCollidersContainer = new GameObject("MainCollidersContainer");
		mainCollidersContainer.transform.parent = parent;

		GameObject floorCollider = new GameObject("FloorCollider");
		floorCollider.transform.parent = parent;
		floorCollider.tag = "Floor";
		floorCollider.layer = LayerMask.NameToLayer("TerrainPlane");
		floorCollider.transform.position = new Vector3(mapCenter.x + mapSize.x * 0.5f, -25.0f,
			mapCenter.y + mapSize.y * 0.5f);
		floorCollider.transform.SetParent(mainCollidersContainer.transform);

		BoxCollider floorBoxCollider = floorCollider.AddComponent<BoxCollider>();
		floorBoxCollider.size = new Vector3(mapSize.x, 50.0f, mapSize.y);

		for (int i = 0; i < mapData.GetLength(0); i++)
		{
			for (int j = 0; j < mapData.GetLength(1); j++)
			{
				if (mapData[i, j] == 2)
				{
					if (areNeighboursWater(i, j, mapData))
					{
						GameObject.Instantiate(prefabs.NavMeshModifierCollider,  5f *  new Vector3(i, 0, j), Quaternion.identity, mainCollidersContainer.transform);
					}
				}
			}
		}
	}
	
	private bool areNeighboursWater(int x, int y, int[,] mapData)
	{
		for (int i = x - 1; i <= x + 1; i++)
		{
			for (int j = y - 1; j <= y + 1; j++)
			{
				if (i == x && j == y)
				{
					continue;
				}
				// Neighbours outside the map are ignored, so border tiles can still qualify.
				if (MathUtils.IsOutOfBounds(new Vector2Int(i, j), mapData))
				{
					continue;
				}
				if (mapData[i, j] != 2)
				{
					return false;
				}
			}
		}
		return true;
	}
}
