[System.Serializable]
public class EnemySpawnerSettings
{
	public int MaxEnemiesCount;
	public int EnemiesPerWaveCount;
	public float WaveInterval;
}
