/*
 * A single frame's touch snapshot. Only the constructor sets updated to true, marking the data as
 * fresh.
 */
using UnityEngine;

public struct TouchInfo
{
    public Vector3 position;
    public int id;
    public TouchPhase phase;
    public bool updated;

    public TouchInfo(Vector3 position, int id, TouchPhase phase)
    {
        this.position = position;
        this.id = id;
        this.phase = phase;
        updated = true;
    }
}
