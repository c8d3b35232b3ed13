using UnityEngine;

// The spawner of an objective: once the objective activates it, it sends a wave each interval.
public class ObjectiveEnemySpawner : EnemySpawner
{
	protected override void Update()
	{
		if (isSpawnerActive && Time.time - lastWaveTimestamp >= spawnerSettings.WaveInterval)
		{
			StartCoroutine(spawnNewWave(EnemyMode.Normal, false));
		}
	}
}
