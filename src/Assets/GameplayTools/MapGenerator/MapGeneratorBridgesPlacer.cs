/*
 * Places bridge pieces for pairs of grid markers: each even-indexed marker is a bridge start and
 * the marker after it is that bridge's end. For every pair it instantiates a start piece, two rows
 * of edge pieces and a support every third tile, all under one "BridgesContainer". Grid
 * coordinates become world positions by multiplying by 5.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorBridgesPlacer
{
	public void PlaceTiles(MapGeneratorPrefabs prefabs, List<Vector2Int> markers, Transform parent)
	{
		GameObject bridgesContainer = new GameObject("BridgesContainer");
		bridgesContainer.transform.parent = parent;

		for (int i = 0; i < markers.Count; i += 2)
		{
			Vector2Int start = markers[i];
			Vector2Int end = markers[i + 1];

			Vector2Int dir = end - start;
			Vector2Int normalized = MathUtils.NormalizeDirection(dir);
			Vector2Int direction = MathUtils.RotateVector2Int(normalized, 270);
			// The start piece sits 1.5 tiles sideways from the end marker, halfway across the
			// 3-tile gap between the two edge rows placed below.
			Vector2 bridgeSupportStartPos = ((Vector2)end + new Vector2(direction.x * 1.5f, direction.y * 1.5f)) * 5f;

			Quaternion bridgeForProperRotation = Quaternion.Euler(0, MathUtils.Vector2IntToRotation(normalized), 0);
			// The second edge row uses the reversed direction, so its pieces face the opposite way
			// from the first row.
			Quaternion bridgeForOppositeRotation = Quaternion.Euler(0, MathUtils.Vector2IntToRotation(normalized * -1), 0);
			Quaternion bridgeSideSupportForProperRotation = Quaternion.Euler(0, MathUtils.Vector2IntToRotation(normalized), 0);

			// We instantiate the starting bridge support
			GameObject.Instantiate(prefabs.BridgeStartPrefab, new Vector3(bridgeSupportStartPos.x, 0, bridgeSupportStartPos.y),
				bridgeForProperRotation, bridgesContainer.transform);

			// Example: start (10,4) and end (10,9) give dir (0,5), so 6 edge pairs are placed, one
			// per tile with both ends included, and supports fall at j = 0 and j = 3.
			int multi = Math.Max(Math.Abs(dir.x), Math.Abs(dir.y)) + 1;

			for (int j = 0; j < multi; j++)
			{
				Vector2Int currentPos = start + (normalized * j);
				Vector2Int rightPos = currentPos + (direction * 3);
				Vector3 realRightPos = new Vector3(rightPos.x, 0, rightPos.y) * 5f;
				Vector3 realLeftPos = new Vector3(currentPos.x, 0, currentPos.y) * 5f;
				GameObject.Instantiate(prefabs.BridgeEdgePrefab, realRightPos, bridgeForProperRotation, bridgesContainer.transform);
				GameObject.Instantiate(prefabs.BridgeEdgePrefab, realLeftPos, bridgeForOppositeRotation, bridgesContainer.transform);

				if (j % 3 == 0)
				{
					// Supports step back from the start piece's position toward the start marker,
					// by 1.5 tiles plus j tiles along the bridge, and are lowered to y = -3.35.
					Vector2 supportPos = bridgeSupportStartPos - (Vector2)normalized * 1.5f * 5f - (Vector2)normalized * j * 5f;
					GameObject.Instantiate(prefabs.BridgeSupportPrefab, new Vector3(supportPos.x, -3.35f, supportPos.y), bridgeSideSupportForProperRotation, bridgesContainer.transform);
				}
			}
		}
	}
}
