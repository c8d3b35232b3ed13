using System;

// The values that the difficulty curves give at one level, shown in the inspector.
[Serializable]
public class DifficultyExample
{
    public string level;
    public int enemiesLimit;
    public int smallEnemiesPerWave;
    public int largeEnemiesPerWave;
    public int smallEnemiesPerGroup;
    public float waveInterval;
    public float spawnerPauseDuration;
}
