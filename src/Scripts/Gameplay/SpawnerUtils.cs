/*
 * Spawns pooled enemies and finds free spawn points. Every public SpawnEnemy overload feeds
 * spawnEnemy, which takes an enemy from EnemyConfig's pool, moves it, wires death callbacks, adds
 * components for its mode and options, and finally announces it through EnemySpawned. Spawn points
 * come from a ring of probes, each kept only if an overlap sphere of the enemy's check radius hits
 * nothing on a blocking layer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class SpawnerUtils {

	/// <summary>
	/// Shared result buffer. Every getAvailableSpawns call clears it, refills it and returns this
	/// same list, so a caller that keeps the result must copy it before the next call.
	/// </summary>
	private static List<Vector3> positions  = new List<Vector3>();
	private static int spawnMask = ~(( 1 << LayerMask.NameToLayer("TerrainPlane") ) | ( 1 << LayerMask.NameToLayer("Ignore Raycast") ));
	private static UnityEngine.Object skullResource = Resources.Load("Prefabs/LevelPieces/Objectives/EliteSkullSprite");
	public delegate void EnemySpawnedCallback(GameObject enemy);
	/// <summary>
	/// Invoked with the new enemy after it is fully set up, and only when it has subscribers.
	/// </summary>
	public static EnemySpawnedCallback EnemySpawned;

	
	/// <summary>
	/// The overloads fill missing arguments with a plain zombie, Normal mode, no skull and no
	/// distance check.
	/// </summary>
	public static GameObject SpawnEnemy(Vector3 spawnPosition)
	{
		return spawnEnemy(spawnPosition, EnemyIds.ENEMY_ZOMBIE_PLAIN, EnemyMode.Normal, false, false);
	}

	public static GameObject SpawnEnemy(Vector3 spawnPosition, EnemyIds enemyId)
	{
		return spawnEnemy(spawnPosition, enemyId, EnemyMode.Normal, false, false);
	}

	public static GameObject SpawnEnemy(Vector3 spawnPosition, EnemyMode enemyMode)
	{
		return spawnEnemy(spawnPosition, EnemyIds.ENEMY_ZOMBIE_PLAIN, enemyMode, false, false);
	}

	public static GameObject SpawnEnemy(Vector3 spawnPosition, EnemyIds enemyId, EnemyMode enemyMode)
	{
		return spawnEnemy(spawnPosition, enemyId, enemyMode, false, false);
	}

	public static GameObject SpawnEnemy(Vector3 spawnPosition, EnemyIds enemyId, EnemyMode enemyMode, bool shouldAttachSkull, bool killIfFarFromplayer)
	{
		return spawnEnemy(spawnPosition, enemyId, enemyMode, shouldAttachSkull, killIfFarFromplayer);
	}

	private static GameObject spawnEnemy(Vector3 position, EnemyIds enemyId = EnemyIds.ENEMY_ZOMBIE_PLAIN, EnemyMode enemyMode=EnemyMode.Normal, bool shouldAttachSkull=false, bool killIfFarFromPlayer=false)
	{
		// When the pool yields nothing, no spawn is counted and null is returned.
		GameObject enemy = EnemyConfig.getFromPool(enemyId);
		
		if (enemy != null)
		{
			GameData.Instance.IncreaseEnemySpawnCount();
			NavMeshAgent nm = enemy.GetComponent<NavMeshAgent>();
			// The agent is off while the transform moves, so the move is not made under an active
			// agent; re-enabling places it at the new position.
			if (nm) nm.enabled = false;
			enemy.transform.position = position;
			if (nm) nm.enabled = true;

			HealthHandler enemyHealth = enemy.GetComponent<HealthHandler>();
			if (enemyHealth && !enemy.GetComponent<AIHandler>()) // an AIHandler records its own kill, as its recordKillFlag says
			{
				enemyHealth.addOnDeathCallback(() => {
					GameData.Instance.recordKill(enemyId, enemy);
				});
			}

			if (killIfFarFromPlayer) enemy.AddComponent<SpawnedEnemyHandler>();

			GameObject skullSprite = null;

			if (enemyMode == EnemyMode.Elite)
			{
				enemy.AddComponent<EliteEnemyHandler>();
			}
			else if (enemyMode == EnemyMode.Chase)
			{
				ChaseAIAction chaseAIAction = enemy.GetComponent<ChaseAIAction>();
				if (chaseAIAction)
				{
					chaseAIAction.SetTarget(LevelController.Instance.player);
				}
			}
			if (shouldAttachSkull)
			{
				// The skull is parented to the enemy and destroyed by a death callback; without a
				// HealthHandler no such callback is added.
				skullSprite = UnityEngine.Object.Instantiate(skullResource, enemy.transform) as GameObject;

				if (skullSprite != null && enemyHealth)
				{
					enemyHealth.addOnDeathCallback(() => {
						UnityEngine.Object.Destroy(skullSprite);
					});
				}
				
			}
			
			if (EnemySpawned != null)
			{
				EnemySpawned(enemy);
			}

			return enemy;
			
		}
		
		return null;
	}

	public static List<Vector3> GetAvailableSpawns(Vector3 startVector, float radius, float enemyColliderRadius)
	{
		return getAvailableSpawns(startVector, radius, enemyColliderRadius);
	}

	public static List<Vector3> GetAvailableSpawns(Vector3 startVector, float radius, float enemyColliderRadius, float angleStep)
	{
		return getAvailableSpawns(startVector, radius, enemyColliderRadius, angleStep);
	}

	private static List<Vector3> getAvailableSpawns(Vector3 startVector, float radius, float enemyColliderRadius, float angleStep = 10.0f)
	{
		positions.Clear();

		for (float ang = 0.0f; ang < 360f; ang += angleStep)
		{
			// The distance scale is (sin(r)+1)/1.5 with r in [0,1], so each probe lands between
			// about 0.67 and 1.23 times radius from the centre; with angleStep 10 there are 36
			// probes.
			Vector3 pos = startVector + (Quaternion.AngleAxis(ang, Vector3.up) * Vector3.forward) * radius * ((Mathf.Sin(UnityEngine.Random.value)+1f)/(1.5f));
			if (CanSpawnAtGivenPosition(pos, enemyColliderRadius))
			{
				positions.Add(pos);
				Debug.DrawLine(pos, pos + Vector3.up * 3.0f, Color.green, 2);
			}
			else
			{
				Debug.DrawLine(pos, pos + Vector3.up * 3.0f, Color.red, 2);
			}
		}

		return positions;
	}

	public static bool CanSpawnAtGivenPosition(Vector3 position, float radius)
	{
		if (Physics.CheckSphere(position, radius, spawnMask))
		{
			return false;
		}

		return true;
	}

	public static float GetCheckRadiusForEnemy(EnemyIds enemyId)
	{
		float ret = 1.0f;
		GameObject enemy = EnemyConfig.getFromPool(enemyId);
		if (enemy != null)
		{
			Collider enemyCollider = enemy.GetComponent<Collider>();
			// The pooled object is activated so its bounds can be read, then deactivated again,
			// leaving it inactive whatever its prior state.
			enemyCollider.gameObject.SetActive(true);
			// The result is the larger of 1 and half the X or Z size; e.g. a 3 by 1.5 collider
			// gives 1.5.
			ret = Mathf.Max(ret, enemyCollider.bounds.size.x * 0.5f);
			ret = Mathf.Max(ret, enemyCollider.bounds.size.z * 0.5f);
			enemyCollider.gameObject.SetActive(false);
		}

		return ret;
	}

	public static float GetCheckRadiusForEnemySpecs(List<EnemyIds> enemyIds)
	{
		float ret = 1.0f;

		// Same measure as GetCheckRadiusForEnemy, taken over all ids and keeping the largest; an
		// empty list gives 1.
		for (int i = 0; i < enemyIds.Count; ++i)
		{
			GameObject enemy = EnemyConfig.getFromPool(enemyIds[i]);
			if (enemy != null)
			{
				Collider enemyCollider = enemy.GetComponent<Collider>();
				enemyCollider.gameObject.SetActive(true);
				ret = Mathf.Max(ret, enemyCollider.bounds.size.x * 0.5f);
				ret = Mathf.Max(ret, enemyCollider.bounds.size.z * 0.5f);
				enemyCollider.gameObject.SetActive(false);
			}
		}

		return ret;
	}
	

}
