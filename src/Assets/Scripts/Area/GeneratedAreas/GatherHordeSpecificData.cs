/*
 * Serializable count of enemies to gather plus a bomb object reference.
 */
using UnityEngine;

[System.Serializable]
public struct GatherHordeSpecificData
{
    public int EnemiesToGather;
    public GameObject Bomb;
}
