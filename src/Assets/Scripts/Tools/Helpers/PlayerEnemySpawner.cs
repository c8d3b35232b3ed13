using UnityEngine;

// The player's spawner: while the level runs, it sends a wave around the player each interval, by the mission's weights, each
// enemy chasing the player and let go once it is left far behind.
public class PlayerEnemySpawner : EnemySpawner
{
	[SerializeField] private float spawnDistance;

	protected override void Start()
	{
		base.Start();
		distanceFromCenter = spawnDistance;
		SetSpawnerActive(true);
	}

	protected override void Update()
	{
		if (isSpawnerActive && LevelController.Instance.gameRunning && Time.time - lastWaveTimestamp >= spawnerSettings.WaveInterval)
		{
			StartCoroutine(spawnNewWave(EnemyMode.Chase, true));
		}
	}
}
