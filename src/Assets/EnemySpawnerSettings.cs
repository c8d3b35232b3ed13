/*
 * Serializable spawner settings: enemy cap, enemies per wave and wave interval.
 */
using UnityEngine;

[System.Serializable]
public struct EnemySpawnerSettings
{
    public int MaxEnemiesCount;

    public int EnemiesPerWaveCount;

    public float WaveInterval;
}
