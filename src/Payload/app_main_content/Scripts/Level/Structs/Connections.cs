/*
 * Serializable record of a level piece's four side connections, one PieceConnection per side, with
 * a ToString that prints all four on one line for logs.
 */
using UnityEngine;

[System.Serializable]
public class Connections
{
    [Tooltip("Top is positive Z")]
    public PieceConnection top;

    [Tooltip("Right is positive X")]
    public PieceConnection right;

    [Tooltip("Left is negative X")]
    public PieceConnection left;

    [Tooltip("Bottom is negative Z")]
    public PieceConnection bottom;

    public override string ToString()
	{
		return "Connections:[TOP:" + top + ", RIGHT:" + right + ", LEFT:" + left + ", BOTTOM:" + bottom + "]";
	}
}
