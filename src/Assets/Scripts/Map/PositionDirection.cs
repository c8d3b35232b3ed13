/*
 * Grid position paired with a direction, both integer vectors.
 */
using UnityEngine;

public struct PositionDirection
{
    public Vector2Int Position;
    public Vector2Int Direction;
}
