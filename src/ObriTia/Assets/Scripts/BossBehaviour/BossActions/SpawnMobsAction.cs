/*
 * Spawns configured waves of pooled enemies around a target: the player when BossBehaviour passes
 * it, or the boss itself when no target is given. A coroutine on LevelController handles one wave
 * at a time. It picks the enemy kinds allowed on the current planet and level, takes mobs from the
 * pool, and places them on terrain points in a ring around the target. It then waits before the
 * next wave, and ActionEnded fires only after the last wave's wait.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/SpawnMobsAction")]
public class SpawnMobsAction : BossAction
{
    public float BetweenWavesInterval;
    public Wave[] Waves;

    public override void Initialize()
    {
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        target = target == null ? parent : target;
        LevelController.Instance.StartCoroutine(spawnMobsAround(target.transform));
    }

    private IEnumerator spawnMobsAround(Transform playerTransform)
    {
        int terrainLayer = LayerMask.NameToLayer("TerrainPlane");
        WaitForSeconds WFS = new WaitForSeconds(BetweenWavesInterval);

        for (int i=0; i < Waves.Length; i++){
            List<EnemySpecs> currentEnemySpecs = getSpecsOfType(Waves[i].EnemyTypes);
            List<GameObject> spawnedMobs = new List<GameObject>();
            // A wave with no matching enemy kinds is skipped with a warning and gets no
            // between-waves wait.
            if (currentEnemySpecs.Count <= 0)
            {
                Debug.LogWarning("[BOSS SPAWN MOBS SKILL] Your settings are not proper for current level, mobs that you try to spawn can't be spawned.");
                continue;
            }

            // The cast radius grows with the widest x or z bounds among the wave's mobs, with a
            // minimum of 1.
            float largestColliderRadius = 1;
            for (int j = 0; j < Waves[i].MobsToSpawn; j++)
            {
                GameObject enemy = EnemyConfig.getFromPool(Utils.RandomEntry(currentEnemySpecs).id);
                if (enemy != null)
                {
                    GameData.Instance.IncreaseEnemySpawnCount();
                    Collider enemyCollider = enemy.GetComponent<Collider>();
                    largestColliderRadius = Mathf.Max(largestColliderRadius, enemyCollider.bounds.size.x);
                    largestColliderRadius = Mathf.Max(largestColliderRadius, enemyCollider.bounds.size.z);
                    spawnedMobs.Add(enemy);
                }
            }
            List<Vector3> spawns = getSpawns(playerTransform, Waves[i].SpawnDistanceFromPlayer, largestColliderRadius, terrainLayer);
            // Each point is removed once it is used, so no two mobs share a point. If there are
            // fewer points than mobs, the extra mobs keep the position they had when taken from
            // the pool.
            for (int j = 0; j < spawnedMobs.Count; j++)
            {
                if (spawns.Count <= 0)
                {
                    break;
                }
                int position = UnityEngine.Random.Range(0, spawns.Count);
                spawnedMobs[j].transform.position = spawns[position];
                spawns.RemoveAt(position);
            }
            yield return WFS;
        }
        callActionEnded();
    }

    private List<EnemySpecs> getSpecsOfType(EnemyType[] types)
    {
        // The planet's enemy list is copied before it is filtered.
        List<EnemySpecs> enemyListClone = new List<EnemySpecs>(EnemyConfig.getEnemiesOnPlanet(GameData.Instance.getSessionPlanet(), GameData.Instance.getSessionLevel()));
        return enemyListClone.FindAll(spec => types.ToList().Contains(spec.type));
    }

    private List<Vector3> getSpawns(Transform playerTransform, float spawnDistance, float largestColliderRadius, int terrainLayer)
    {
        List<Vector3> spawnPositions = new List<Vector3>();
        // Makes 36 candidates, one every 10 degrees at spawnDistance, each cast from 20 units up
        // with radius 1 plus the widest collider size; only hits on TerrainPlane count.
        for (float i = 0; i < 360; i += 10)
        {
            Vector3 position = playerTransform.transform.position + (Quaternion.AngleAxis(i, Vector3.up) * Vector3.forward * spawnDistance) + Vector3.up * 20;
            if (Physics.SphereCast(position, 1 + largestColliderRadius, Vector3.down, out RaycastHit hit)
                    && hit.collider.gameObject.layer == terrainLayer)
            {
                spawnPositions.Add(hit.point);
                Debug.DrawRay(hit.point, Vector3.up * 10, Color.red, 1);
            }
        }
        return spawnPositions;
    }

    public override void AnimationEvent(string param) { }
    public override void StopAction() { }
}
