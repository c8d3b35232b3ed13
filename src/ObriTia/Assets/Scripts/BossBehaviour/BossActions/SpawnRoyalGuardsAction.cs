/*
 * Keeps two royal guards beside the boss. Each start of the action builds any guard that does not
 * yet exist, as an altered and inactive copy of EnemyPrefab. It then teleports every dead or
 * inactive guard to a random terrain point 8 units from the boss, restores its health, and gives
 * it a fresh BossBehaviour that runs only GuardAction. The action ends within the same call.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/SpawnRoyalGuardsAction")]
public class SpawnRoyalGuardsAction : BossAction
{
    public GameObject TeleportEffect;
    public GameObject EnemyPrefab;
    public Mesh AlternativeMesh;
    public BossActionContainer GuardAction;
    private List<GameObject> guards;
    private int NumberOfGuards;

    /// <summary>
    /// This is reached through the base Initialize(GameObject) overload. It fixes the guard count
    /// at two and creates one null slot per guard.
    /// </summary>
    public override void Initialize()
    {
        guards = new List<GameObject>();
        NumberOfGuards = 2;
        for (int i = 0; i < NumberOfGuards; i++)
        {
            guards.Add(null);
        }
    }

    public override void StartAction(GameObject parent, GameObject target = null)
    {
        for(int i = 0; i < NumberOfGuards; i++)
        {
            if (guards[i] == null)
            {
                guards[i] = spawnGuard();
            }

            // New guards are built inactive, so they count as dead and get placed on this same
            // pass.
            if (isGuardDead(guards[i]))
            {
                resetGuard(guards[i], parent.transform.position);
            }
        }
        callActionEnded();
    }

    private bool isGuardDead(GameObject enemy)
    {
        return enemy != null && (enemy.GetComponent<HealthHandler>().isDead() || !enemy.activeSelf);
    }

    private GameObject spawnGuard()
    {
        GameObject enemy = Instantiate<GameObject>(EnemyPrefab);

        HealthHandler huntedHandler = enemy.GetComponent<HealthHandler>();
        huntedHandler.hitColor = Color.red;
        // Guard health is set to four times the prefab's initial health.
        huntedHandler.setMaxHealth((int)(huntedHandler.getInitialHealth() * 4));

        // The guard loses its MeleeHandler but keeps chasing at speed 3.5 with a minimum distance
        // of 3.
        Destroy(enemy.GetComponent<MeleeHandler>());

        TargetChaseHandler targetChaseHandler = enemy.GetComponent<TargetChaseHandler>();
        targetChaseHandler.speed = 3.5f;
        targetChaseHandler.minDistance = 3f;

        // A skull sprite loaded from Resources is parented to the guard, shrunk to two thirds,
        // lifted 0.4 units, and later tinted gray. The guard itself grows 1.5 times and swaps its
        // skinned mesh for AlternativeMesh.
        GameObject chanelingSprite = Instantiate(Resources.Load("Prefabs/LevelPieces/Objectives/SwarmSkullSprite"), enemy.transform) as GameObject;
        chanelingSprite.transform.localScale = chanelingSprite.transform.localScale / 1.5f;
        chanelingSprite.transform.localPosition = chanelingSprite.transform.localPosition + new Vector3(0,0.4f,0);

        enemy.transform.localScale = enemy.transform.localScale * 1.5f;
        chanelingSprite.GetComponent<SpriteRenderer>().color = Color.gray;

        enemy.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh = AlternativeMesh;

        enemy.SetActive(false);
        return enemy;
    }

    private void resetGuard(GameObject guard, Vector3 spawnOrigin)
    {
        List<Vector3> possiblePositions = getSpawns(spawnOrigin);
        if (possiblePositions.Count == 0)
        {
            // Without a valid point the guard is left untouched, so a guard that was never placed
            // stays inactive.
            return;
        }

        Vector3 positionToSpawn = possiblePositions[UnityEngine.Random.Range(0, possiblePositions.Count)];
        GameObject teleportParticles = Instantiate<GameObject>(TeleportEffect);
        teleportParticles.transform.position = positionToSpawn;

        guard.transform.position = positionToSpawn;
        guard.SetActive(true);
        HealthHandler huntedHandler = guard.GetComponent<HealthHandler>();
        huntedHandler.reset();
        huntedHandler.healthBarRoot.SetActive(true);

        // Replacing BossBehaviour gives the guard a new config that holds only GuardAction; the
        // new component's Start clones and runs it.
        Destroy(guard.GetComponent<BossBehaviour>());
        BossBehaviour swarmLordBoss = guard.AddComponent<BossBehaviour>();
        swarmLordBoss.BossFightConfig = (BossFightConfig)ScriptableObject.CreateInstance(typeof(BossFightConfig));
        swarmLordBoss.BossFightConfig.ActionContainers.Add(GuardAction);
    }

    private List<Vector3> getSpawns(Vector3 position)
    {
        int terrainLayer = LayerMask.NameToLayer("TerrainPlane");
        float largestColliderRadius = 1.5f;
        float spawnDistanceFromPlayer = 8;
        List<Vector3> spawnPositions = new List<Vector3>();
        // Samples a point every 10 degrees on an 8-unit circle around the boss, cast down from 20
        // units up with radius 2.5. Points must land on TerrainPlane, and their distance to the
        // player is not checked.
        for (float i = 0; i < 360; i += 10)
        {
            Vector3 position1 = position + (Quaternion.AngleAxis(i, Vector3.up) * Vector3.forward * spawnDistanceFromPlayer) + Vector3.up * 20;
            if (Physics.SphereCast(position1, 1 + largestColliderRadius, Vector3.down, out RaycastHit hit)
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
