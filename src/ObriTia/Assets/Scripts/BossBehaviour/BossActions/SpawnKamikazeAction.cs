/*
 * Spawns waves of kamikaze guards around the boss. A coroutine run on LevelController works
 * through the waves, while the action itself reports that it has ended at once. Each guard is
 * built once, kept in a fixed slot and reused. When it is dead or inactive, it is moved to a
 * terrain point near the boss, reset, and given its own BossBehaviour that runs only GuardAction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/SpawnKamikazeAction")]
public class SpawnKamikazeAction : BossAction
{
    public GameObject TeleportEffect;
    public GameObject EnemyPrefab;
    public BossActionContainer GuardAction;
    public float randomDelayInSpawn = 1;
    public int NumberOfKamikazesInWave;
    public int NumberOfWaves;
    public int WaveInterval;
    /// <summary>
    /// Holds one slot per guard across all waves; a slot stays null until its guard is first built.
    /// </summary>
    private List<GameObject> guards;
    private HealthHandler bossHealthHandler;

    public override void Initialize(GameObject self)
    {
        guards = new List<GameObject>();
        for(int i =0; i < NumberOfKamikazesInWave * NumberOfWaves; i++)
        {
            guards.Add(null);
        }
        bossHealthHandler = self.GetComponent<HealthHandler>();
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        LevelController.Instance.StartCoroutine(actionCoroutine(parent));
        callActionEnded();
    }

    private IEnumerator actionCoroutine(GameObject parent)
    {
        WaitForSeconds ws = new WaitForSeconds(WaveInterval);
        // Boss health is checked only before each wave, so a wave that is already under way
        // finishes even if the boss dies.
        for (int j =0; j < NumberOfWaves && bossHealthHandler.getHealth() > 0; j++) { 
            for (int i = 0; i < NumberOfKamikazesInWave; i++)
            {
                // Slots for wave j start at j * NumberOfKamikazesInWave; for example, with 3
                // guards per wave, guard i = 2 of wave j = 1 uses slot 5.
                if (guards[i + j * NumberOfKamikazesInWave] == null)
                {
                    guards[i + j * NumberOfKamikazesInWave] = spawnGuard();
                }

                // A freshly built guard is inactive, so this branch also places it for the first
                // time. A live, active guard from an earlier run is left alone.
                if (isGuardDead(guards[i + j * NumberOfKamikazesInWave]))
                {
                    resetGuard(guards[i + j * NumberOfKamikazesInWave], parent.transform.position);
                }
                // Each spawn waits a random 0 to randomDelayInSpawn seconds, which spreads the
                // guards out over time.
                yield return new WaitForSeconds(UnityEngine.Random.RandomRange(0f, randomDelayInSpawn));
            }
            // WaveInterval seconds separate the waves; after the last wave, a fixed two-second
            // wait ends the coroutine.
            if (j + 1 < NumberOfWaves)
            {
                yield return ws;
            }
            else
            {
                yield return CoroutineUtils.General.WaitFor2000Ms;
            }
        }
    }

    private bool isGuardDead(GameObject enemy)
    {
        // Null counts as not dead, while a disabled guard counts as dead so that it can be reused.
        return enemy != null && (enemy.GetComponent<HealthHandler>().isDead() || !enemy.activeSelf);
    }

    private GameObject spawnGuard()
    {
        GameObject enemy = Instantiate<GameObject>(EnemyPrefab);

        HealthHandler huntedHandler = enemy.GetComponent<HealthHandler>();
        huntedHandler.hitColor = Color.red;
        // Guards get four times the prefab's initial health, tighter chase distances, and 1.5
        // times the scale.
        huntedHandler.setMaxHealth((int)(huntedHandler.getInitialHealth() * 4));

       

        TargetChaseHandler targetChaseHandler = enemy.GetComponent<TargetChaseHandler>();
        targetChaseHandler.speed = 3.5f;
        targetChaseHandler.minDistance = 1f;
        targetChaseHandler.maxDistance = 3f;

        enemy.transform.localScale = enemy.transform.localScale * 1.5f;
        

        enemy.SetActive(false);
        return enemy;
    }

    private void resetGuard(GameObject guard, Vector3 spawnOrigin)
    {
        List<Vector3> possiblePositions = getSpawns(spawnOrigin);
        if (possiblePositions.Count == 0)
        {
            // With no valid spawn point the guard is left as it was, so a new guard stays inactive
            // until a later run of the action.
            return;
        }

        Vector3 positionToSpawn = possiblePositions[UnityEngine.Random.Range(0, possiblePositions.Count)];
        GameObject teleportParticles = Instantiate<GameObject>(TeleportEffect);
        teleportParticles.transform.position = positionToSpawn;

        // The SelfExploder is reset along with health so that a reused guard starts fresh.
        guard.GetComponent<SelfExploder>().reset();
        guard.transform.position = positionToSpawn;
        guard.SetActive(true);
        HealthHandler huntedHandler = guard.GetComponent<HealthHandler>();
        if (huntedHandler != null)
        {
            huntedHandler.reset();
            
            if (huntedHandler.healthBarRoot != null)
            {
                huntedHandler.healthBarRoot.SetActive(true);
            }
        }

        // Any existing BossBehaviour is removed and a new one is added whose fresh config lists
        // only GuardAction; the new component's Start then clones and runs that action on the
        // guard.
        Destroy(guard.GetComponent<BossBehaviour>());
        BossBehaviour boss = guard.AddComponent<BossBehaviour>();
        boss.BossFightConfig = (BossFightConfig)ScriptableObject.CreateInstance(typeof(BossFightConfig));
        boss.BossFightConfig.ActionContainers.Add(GuardAction);
        GameData.Instance.IncreaseEnemySpawnCount();
    }

    private List<Vector3> getSpawns(Vector3 position)
    {
        int terrainLayer = LayerMask.NameToLayer("TerrainPlane");
        float largestColliderRadius = 1.5f;
        float spawnDistanceFromPlayer = 8f;
        List<Vector3> spawnPositions = new List<Vector3>();
        Vector3 playerPos = LevelController.Instance.player.transform.position;
        playerPos = new Vector3(playerPos.x, 0, playerPos.z);
        for (float i = 0; i < 360; i += 10)
        {
            // Candidate points lie every 10 degrees on a circle of 8 units around the origin. Each
            // is cast down from 20 units above with a sphere of radius 2.5.
            Vector3 position1 = position + (Quaternion.AngleAxis(i, Vector3.up) * Vector3.forward * spawnDistanceFromPlayer) + Vector3.up * 20;

            float sqrDstToTarget = (playerPos - new Vector3(position1.x, 0, position1.z)).sqrMagnitude;
            // Since 81 is 9 squared, only points more than 9 units from the player horizontally
            // are kept, and only when the cast lands on the TerrainPlane layer.
            if (sqrDstToTarget > 81 && Physics.SphereCast(position1, 1 + largestColliderRadius, Vector3.down, out RaycastHit hit)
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
