/*
 * Base for components that spawn enemies in waves and balance the mix of enemy types against the
 * current mission's weights. Start scales the serialized settings by campaign curves for the
 * session level, builds per-type weight and live-count tables, and finds the largest check radius
 * for spawn points. Subclasses implement Update and run spawnNewWave. spawnNewWave spawns up to
 * the wave size, capped by the room left, at random free points near the spawner, and waits while
 * the spawner is inactive. Each spawned enemy gets death and destroy hooks that lower the counts,
 * so room opens up as enemies die.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class EnemySpawner : MonoBehaviour
{
	[SerializeField] protected EnemySpawnerSettings spawnerSettings;
	[SerializeField] protected bool shouldAttachSkull;

	/// <summary>
	/// Weight of each type from the mission; it has the same keys as enemiesCount.
	/// </summary>
	public Dictionary<EnemyIds, float> enemiesWeights;
	
	protected float lastWaveTimestamp;
	protected bool isSpawnerActive;
	protected float distanceFromCenter;

	private List<Vector3> availableSpawnsList;
	private List<EnemyIds> idsThatCanSpawn;
	private float largestCheckRadius;

	private Dictionary<EnemyIds, int> enemiesCount;
	private List<GameObject> spawnedEnemies;
	/// <summary>
	/// The live total; it changes together with spawnedEnemies and enemiesCount.
	/// </summary>
	private int spawnedEnemiesCount;
	private float totalWeight;
	
	private SimpleCallback deathCallback;

	protected abstract void Update();
	
	protected virtual void Start()
	{
		availableSpawnsList = new List<Vector3>();
		spawnedEnemies = new List<GameObject>();
		spawnedEnemiesCount = 0;
		
		distanceFromCenter = 1f;
		includeMultipliers();
		populateEnemiesInfo();
		findLargestCheckRadius();
	}

	public void AddOnDeathCallback(SimpleCallback deathCallback)
	{
		// Keeps only one callback, replacing any earlier one, and it is attached only to enemies
		// spawned after this call.
		this.deathCallback = deathCallback;
	}

	public virtual void SetSpawnerActive(bool active)
	{
		isSpawnerActive = active;
		// Activating or deactivating also records the current time as the last wave time.
		lastWaveTimestamp = Time.time;
	}

	public int GetMaxEnemiesCount()
	{
		return spawnerSettings.MaxEnemiesCount;
	}

	public virtual bool IsSpawnerActive()
	{
		return isSpawnerActive;
	}

	public int GetEnemiesPerWaveCount()
	{
		return spawnerSettings.EnemiesPerWaveCount;
	}

	public GameObject GetAnyEnemy()
	{
		if (spawnedEnemies.Count > 0)
		{
			return spawnedEnemies[0];
		}
		return null;
	}

	private void includeMultipliers()
	{
		GalaxyCampaign campaign = GameData.Instance.getCampaign();
		float newMax = campaign.EasyModeMultipliers.MaximumEnemyCountMultiplier.Evaluate(
			GameData.Instance.getSessionLevel()) * spawnerSettings.MaxEnemiesCount;
		float newPerWave = campaign.EasyModeMultipliers.EnemiesPerWaveCountMultiplier.Evaluate(
			GameData.Instance.getSessionLevel()) * spawnerSettings.EnemiesPerWaveCount;
		float newInterval = campaign.EasyModeMultipliers.EnemiesWaveIntervalMultiplier.Evaluate(
			GameData.Instance.getSessionLevel()) * spawnerSettings.WaveInterval;
		spawnerSettings.MaxEnemiesCount = (int) newMax;
		spawnerSettings.EnemiesPerWaveCount = (int) newPerWave;
		// The casts truncate; for example, a 0.75 multiplier on a maximum of 10 gives 7.
		spawnerSettings.WaveInterval = (int) newInterval;
	}

	private void populateEnemiesInfo()
	{
		enemiesWeights = new Dictionary<EnemyIds, float>();
		enemiesCount = new Dictionary<EnemyIds, int>();
		idsThatCanSpawn = new List<EnemyIds>();
		Mission currentMission = GameData.Instance.GetCurrentMission();
		totalWeight = 0;
		for (int i = 0; i < currentMission.EasyModeWeights.Length; i++)
		{
			// Dictionary.Add throws if the mission lists the same EnemyId twice.
			enemiesWeights.Add(currentMission.EasyModeWeights[i].EnemyId, currentMission.EasyModeWeights[i].Weight);
			enemiesCount.Add(currentMission.EasyModeWeights[i].EnemyId, 0);
			totalWeight += currentMission.EasyModeWeights[i].Weight;
		}
	}

	private void findLargestCheckRadius()
	{
		largestCheckRadius = SpawnerUtils.GetCheckRadiusForEnemySpecs(enemiesWeights.Keys.ToList());
	}
	
	protected virtual IEnumerator spawnNewWave(EnemyMode enemyMode, bool killIfFarFromPlayer, bool ignoreActive = false)
	{
		// Stays near float.MaxValue while the wave is in progress, and is set to Time.time when it
		// ends.
		lastWaveTimestamp = float.MaxValue - spawnerSettings.WaveInterval;//to allow other enemies to spawn...
		// For example, a maximum of 10 with 8 alive and a wave size of 5 gives 2; at or over the
		// maximum, the result is zero or less and nothing spawns.
		int maxEnemiesInThisWave = Mathf.Min(spawnerSettings.MaxEnemiesCount - spawnedEnemiesCount, 
			spawnerSettings.EnemiesPerWaveCount);
		while (maxEnemiesInThisWave > 0)
		{
			List<Vector3> availableSpawns = getAvailableSpawns(transform.position);
			while (availableSpawns.Count > 0 && maxEnemiesInThisWave > 0)
			{
				// While inactive it waits 100 ms and checks again without using up a spawn point.
				if (!isSpawnerActive && !ignoreActive)
				{
					yield return CoroutineUtils.General.WaitFor100Ms;
					continue;
				}
				int spawnIndex = UnityEngine.Random.Range(0, availableSpawns.Count);
				if (spawnEnemy(availableSpawns[spawnIndex], enemyMode, killIfFarFromPlayer))
				{
					maxEnemiesInThisWave--;
				}
				// The point is dropped whether or not the spawn worked, so a failed point is not
				// tried again in this pass.
				availableSpawns.RemoveAt(spawnIndex);
				yield return CoroutineUtils.General.WaitFor50Ms;
			}
			// If the points run out before the quota is met, it waits and fetches a fresh list;
			// the outer loop repeats until the quota is reached.
			if (maxEnemiesInThisWave > 0)
				yield return CoroutineUtils.General.WaitFor500Ms; // PERFORMANCE-HITCH WAVE SPAWNER
		}
		lastWaveTimestamp = Time.time;
	}

	protected List<Vector3> getAvailableSpawns(Vector3 startVector)
	{
		// Reuses one list, so a list returned earlier is overwritten by the next call.
		availableSpawnsList.Clear();
		availableSpawnsList.AddRange(SpawnerUtils.GetAvailableSpawns(startVector, distanceFromCenter, 
			largestCheckRadius));
		return availableSpawnsList;
	}

	protected bool spawnEnemy(Vector3 spawnPosition, EnemyMode enemyMode, bool killIfFarFromplayer)
	{
		EnemyIds enemyId = getEnemyIdToSpawn();
		GameObject enemy = SpawnerUtils.SpawnEnemy(spawnPosition, 
			enemyId, enemyMode,
			shouldAttachSkull, killIfFarFromplayer);
		if (enemy != null)
		{
			spawnedEnemies.Add(enemy);
			spawnedEnemiesCount++;
			enemiesCount[enemyId]++;

			HealthHandler playerHealth = enemy.GetComponent<HealthHandler>();
			if (playerHealth)
			{
				if (deathCallback != null)
				{
					playerHealth.addOnDeathCallback(deathCallback);
				}
				
				playerHealth.addOnDeathCallback(() =>
				{
					removeDeadEnemy(enemyId, enemy);
				});
			}
			
			SpawnedEnemyHandler enemyDestroyer = enemy.GetComponent<SpawnedEnemyHandler>();
			if (enemyDestroyer)
			{
				enemyDestroyer.destroyEvent = () =>
				{
					 removeDeadEnemy(enemyId, enemy);
				};
			}
		}

		return enemy != null;
	}

	private void removeDeadEnemy(EnemyIds enemyId, GameObject enemy)
	{
		enemiesCount[enemyId]--;
		spawnedEnemiesCount--;
		// An ObjectiveEnemySpawner becomes active again when one of its enemies dies.
		if (!isSpawnerActive && this is ObjectiveEnemySpawner)
		{
			SetSpawnerActive(true);
		}
		spawnedEnemies.Remove(enemy);
	}

	protected EnemyIds getEnemyIdToSpawn()
	{
		// Picks the type whose live share is furthest below its weight share. With weights A=3 and
		// B=1 and two of each alive, A gives 0.5-0.75=-0.25 and B gives 0.5-0.25=0.25, so A is
		// chosen.
		float minimumWeighedDifference = float.MaxValue;
		idsThatCanSpawn.Clear();
		foreach (KeyValuePair<EnemyIds, int> pair in enemiesCount)
		{
			float weighedDifference;
			if (spawnedEnemiesCount == 0)
			{
				// With nothing alive, the type with the largest weight wins.
				weighedDifference = 0 - (enemiesWeights[pair.Key] / totalWeight); 
			}
			else
			{
				weighedDifference = pair.Value / (float) spawnedEnemiesCount - (enemiesWeights[pair.Key] / totalWeight);
			}

			if (weighedDifference < minimumWeighedDifference)
			{
				idsThatCanSpawn.Clear();
				minimumWeighedDifference = weighedDifference;
				idsThatCanSpawn.Add(pair.Key);
			}
			else if (weighedDifference == minimumWeighedDifference)
			{
				// Types with equal scores are collected, and one is picked at random.
				idsThatCanSpawn.Add(pair.Key);
			}
		}

		// The mission must list at least one weight, or the list is empty and there is nothing to
		// pick.
		return idsThatCanSpawn[UnityEngine.Random.Range(0, idsThatCanSpawn.Count)];
	}
}
