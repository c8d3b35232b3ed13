/*
 * Describes one grid piece of a generated level: its footprint in cells and side connections,
 * plus, hidden from the inspector, its grid cell, rotated connection sets and allowed quarter-turn
 * rotations.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelPiece : MonoBehaviour
{
    public int width;
    public int height;
    public Connections connections;
    [HideInInspector]
    public int x;
    [HideInInspector]
    public int y;

    public bool destroyOldPiece = true;

    [HideInInspector]
    public List<Connections> rotatedConnections = new List<Connections>();

    [HideInInspector]
    public List<int> possibleRotations = new List<int>(); // 0 - no rotation required, 1 - 90 degree rotation, 2 - 180 degree rotation, 3 - 270 degree rotation
}
