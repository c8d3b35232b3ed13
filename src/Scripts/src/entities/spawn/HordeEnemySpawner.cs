/*
 * Spawns enemies in timed waves on rings around its own position while active. Update starts a
 * wave when the interval has passed, no wave coroutine is running, and the live count leaves room
 * for a full wave. spawnEnemies finds ground positions with getSpawns and places pooled enemies
 * one by one, optionally making the first enemy of the last wave an elite. Each enemy reports its
 * death back to lower the live count, and the spawned, failed and live counters feed the two
 * progress readings. initialize runs from Start and leaves the spawner stopped until startSpawner
 * is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HordeEnemySpawner : MonoBehaviour
{
    [Tooltip("Number of Waves (-1 for Infinity waves)")]
    public int numberOfWaves = -1;
    [Tooltip("Number of enemies spawned in one wave")]
    public int numberOfEnemiesPerWave = 3;
    [Tooltip("Time interval between waves")]
    public float waveInterval = 7;
    [Tooltip("After reaching this limit, spawner will not spawn new enemies")]
    public int spawnedEnemiesLimit = 6;
    [Tooltip("Minimum distance of spawned enemy from origin")]
    public float spawnMinDistance = 3;
    [Tooltip("Maximum distance of spawned enemy from origin")]
    public float spawnMaxDistance = 5;
    [Tooltip("Definition of enemy types that can be spawned")]
    public List<EnemySpawnConfig> enemiesSpawnTable;
    public float healthMultiplier = 1f;
    public float damageMultiplier = 1f;
    [Tooltip("If true, Elite enemy will be spawned in last wave")]
    public bool spawnElite;
    [Tooltip("ENEMY_NONE for random elite")]
    public EnemyIds eliteEnemyId = EnemyIds.ENEMY_NONE;
    public List<BossActionContainer> eliteActions;
    [Tooltip("Disable spawning collectibles (coins, gems)")]
    public bool disableCollectibles;

    private bool _active;
    private float _nextWaveTime;
    private int _currentWave;
    private int _currentEnemyCount;
    private int _spawnedEnemyCount;
    /// <summary>
    /// Enemies the pool could not supply, counted so that progress still reaches 1.
    /// </summary>
    private int _failedSpawnCount;
    /// <summary>
    /// Keeps waves from overlapping: the next wave cannot start until the current one has placed
    /// every enemy.
    /// </summary>
    private bool _isSpawnEnemiesCoroutineRunning;
    private int _terrainLayer;
    private int _colliderPlayerOnlyLayer;
    /// <summary>
    /// Spacing radius used for placement, fixed at 1.1 by reset.
    /// </summary>
    private float _enemyMaxColliderRadius;
    public GameObject capsulePrefab;
    private GameObject _capsule;

    private void Start()
    {
        _terrainLayer = LayerMask.NameToLayer("TerrainPlane");
        _colliderPlayerOnlyLayer = LayerMask.NameToLayer("ColliderPlayerOnly");
        initialize();
    }

    private void initializePool()
    {
        // Creates a pool for each table enemy, plus the fixed elite if one is set, skipping pools
        // that already exist.
        for (int i = 0; i < enemiesSpawnTable.Count; i++)
        {
            EnemySpecs specs = ListConfig<EnemySpecs, EnemyIds>.getSpecs(enemiesSpawnTable[i].enemyId);

            if (!ListConfig<EnemySpecs, EnemyIds>.PoolExists(specs))
            {
                ListConfig<EnemySpecs, EnemyIds>.AddNewElementsToPool(specs);
            }
        }

        if (eliteEnemyId != EnemyIds.ENEMY_NONE)
        {
            EnemySpecs specs = ListConfig<EnemySpecs, EnemyIds>.getSpecs(eliteEnemyId);
            if (!ListConfig<EnemySpecs, EnemyIds>.PoolExists(specs))
            {
                ListConfig<EnemySpecs, EnemyIds>.AddNewElementsToPool(specs);
            }
        }
    }

    private void initializeCapsule()
    {
        // Any earlier capsule is destroyed, so calling initialize again does not leave extra
        // copies.
        if (_capsule)
        {
            Destroy(_capsule);
        }

        if (capsulePrefab)
        {
            _capsule = Instantiate(capsulePrefab, transform);
            // Kept hidden until the first wave starts.
            _capsule.SetActive(false);
        }
        else
        {
            _capsule = null;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!_active)
        {
            return;
        }

        if (numberOfWaves < 0 || _currentWave < numberOfWaves)
        {
            // The room test counts only live enemies. With limit 6 and 3 per wave, a wave starts
            // only while 3 or fewer are alive.
            if (!_isSpawnEnemiesCoroutineRunning && Time.time >= _nextWaveTime &&
                _currentEnemyCount + numberOfEnemiesPerWave <= spawnedEnemiesLimit)
            {
                // The interval is measured from the start of a wave, not from its end.
                _nextWaveTime = Time.time + waveInterval;
                spawnWave();
                ++_currentWave;
            }
        }
    }

    private List<Vector3> getSpawns(Vector3 origin, float distance, float maxColliderRadius, int currentWave)
    {
        List<Vector3> spawns = new List<Vector3>();
        float angle = 0f;
        float angleInc = 0f;
        float distanceInc = 0.5f;

        while (spawns.Count < numberOfEnemiesPerWave)
        {
            float colliderRadius = maxColliderRadius;
            // The first slot of the last wave is reserved for the elite and gets 2.5 times the
            // clearance, with the ring pushed out to at least that radius. With a negative
            // numberOfWaves this test holds in every wave.
            if (spawnElite && spawns.Count == 0 && currentWave >= numberOfWaves - 1)
            {
                colliderRadius *= 2.5f;
                if (colliderRadius > distance)
                {
                    distance = colliderRadius;
                }
            }

            // Candidate point on a ring of the current radius, lifted 20 units so the sphere cast
            // starts above the ground.
            Vector3 spawnOrigin = origin + Quaternion.AngleAxis(angle, Vector3.up) *
                                  (Vector3.forward * distance) + Vector3.up * 20f;

            RaycastHit hit;
            if (Physics.SphereCast(spawnOrigin, colliderRadius, Vector3.down, out hit))
            {
                // Only hits on the TerrainPlane or ColliderPlayerOnly layers are accepted; any
                // other hit counts as a blocked spot.
                if (hit.collider.gameObject.layer == _terrainLayer ||
                    hit.collider.gameObject.layer == _colliderPlayerOnlyLayer)
                {
                    Vector3 spawn = hit.point;
                    // Height is flattened to 0 rather than taken from the hit.
                    spawn.y = 0;
                    spawns.Add(spawn);

                    // The next ring must clear the widest enemy placed on this one.
                    if (colliderRadius > distanceInc)
                    {
                        distanceInc = colliderRadius;
                    }

                    // Law of cosines gives the angle whose chord is 2r on a circle of radius d, so
                    // neighbours do not overlap. For r 1.1 and d 3, cos = 1 - 4.84/18 ≈ 0.731,
                    // about 43 degrees. The clamp turns a radius larger than the ring into 180
                    // degrees.
                    angleInc = Mathf.Acos(Mathf.Clamp(1 - (colliderRadius + colliderRadius) * (colliderRadius + colliderRadius) /
                                              (2 * distance * distance), -1f, 1f)) * Mathf.Rad2Deg;

                    if (float.IsNaN(angleInc))
                    {
                        Debug.LogError("getSpawns(): angleInc = NaN");
                        break;
                    }

                    angle += angleInc;
                    continue;
                }
            }

            // A rejected spot moves 10 degrees on. Once the angle comes within the last spacing of
            // a full turn, the search moves out by twice distanceInc and restarts at angle 0.
            angle += 10;
            if (angle >= 360 - angleInc)
            {
                angle = 0;
                distance += 2 * distanceInc;
                distanceInc = maxColliderRadius;
            }
        }

        return spawns;
    }

    IEnumerator spawnEnemies(int currentWave)
    {
        _isSpawnEnemiesCoroutineRunning = true;
        yield return CoroutineUtils.General.WaitFor1000Ms;
        List<Vector3> spawns = getSpawns(gameObject.transform.position, spawnMinDistance,
            _enemyMaxColliderRadius, currentWave);
        // Index 0 must stay the elite, matching the enlarged clearance getSpawns gave the first
        // position.
        for (int i = 0; i < numberOfEnemiesPerWave; i++)
        {
            if (spawnElite && i == 0 && currentWave >= numberOfWaves - 1)
            {
                // With ENEMY_NONE, the elite type is drawn from the spawn table like any other
                // enemy.
                EnemyIds eliteId = eliteEnemyId != EnemyIds.ENEMY_NONE
                    ? eliteEnemyId
                    : getRandomEnemyFromSpawnTable();
                spawnEnemyAt(eliteId, spawns[i], true);
            }
            else
            {
                EnemyIds enemyId = getRandomEnemyFromSpawnTable();
                spawnEnemyAt(enemyId, spawns[i], false);
            }

            yield return CoroutineUtils.General.WaitFor50Ms;
        }
        // Clearing this lets Update start the next wave.
        _isSpawnEnemiesCoroutineRunning = false;
    }

    private void spawnWave()
    {
        if (_capsule)
        {
            _capsule.SetActive(true);
        }

        StartCoroutine(spawnEnemies(_currentWave));
    }

    private void onEnemyDeath()
    {
        _currentEnemyCount--;
    }

    private void spawnEnemyAt(EnemyIds enemyId, Vector3 spawnPosition, bool spawnElite)
    {
        GameObject enemy = EnemyConfig.getFromPool(enemyId);
        if (enemy == null)
        {
            // A pool miss is counted as failed so progress still reaches 1.
            _failedSpawnCount++;
            return;
        }

        enemy.transform.position = spawnPosition;
        // The death callback lowers the live count that gates the next wave.
        enemy.GetComponent<HealthHandler>().addOnDeathCallback(onEnemyDeath);
        enemy.GetComponent<AIHandler>().spawnEffect = PoolIds.POOLED_UNNASSIGNED;

        HealthHandler healthHandler = enemy.GetComponent<HealthHandler>();
        // Max health is initial health times the multiplier, truncated: 150 at 1.5 gives 225, and
        // 100 at 0.33 gives 33.
        healthHandler.setMaxHealth((int)(healthHandler.getInitialHealth() * healthMultiplier));

        enemy.GetComponent<AttackHandler>().dmgModifier *= damageMultiplier;

        if (spawnElite)
        {
            enemy.AddComponent<EliteEnemyHandler>();

            if (eliteActions != null && eliteActions.Count > 0)
            {
                BossBehaviour bossBehaviour = enemy.AddComponent<BossBehaviour>();
                // Random.Range with ints excludes the upper bound, so any index from 0 to Count-1
                // can be drawn.
                int randomAction = Random.Range(0, eliteActions.Count);
                // A fresh config per elite holds only the one chosen action.
                bossBehaviour.BossFightConfig = (BossFightConfig)ScriptableObject.CreateInstance(typeof(BossFightConfig));
                bossBehaviour.BossFightConfig.ActionContainers.Add(eliteActions[randomAction]);
            }
        }

        if (disableCollectibles)
        {
            CollectibleSource[] collectibles = enemy.GetComponents<CollectibleSource>();
            for (int i = 0; i < collectibles.Length; ++i)
            {
                // Zeroing the drop chance on every CollectibleSource removes the enemy's drops.
                collectibles[i].dropChance = 0f;
            }
        }

        StartCoroutine(setTarget(enemy));

        GameData.Instance.IncreaseEnemySpawnCount();
        _spawnedEnemyCount++;
        _currentEnemyCount++;
    }

    private IEnumerator setTarget(GameObject enemy)
    {
        yield return CoroutineUtils.General.WaitFor100Ms;

        // For 2 seconds of scaled time, the player is set as chase target about every 0.1 s, with
        // the chase component looked up again each time.
        float endTime = Time.time + 2f;
        var WFS = new WaitForSeconds(0.1f);
        while (Time.time < endTime)
        {
            TargetChaseHandler chase = enemy.GetComponent<TargetChaseHandler>();
            if (chase)
            {
                chase.setTarget(LevelController.Instance.player);
                chase.enabled = true;
            }
            yield return WFS;
        }
    }

    private EnemyIds getRandomEnemyFromSpawnTable()
    {
        float totalWeight = 0;
        for (int i = 0; i < enemiesSpawnTable.Count; i++)
        {
            totalWeight += enemiesSpawnTable[i].weight;
        }

        // Weighted draw: weights 1 and 3 give a total of 4, so a roll of 0.8 picks the first entry
        // and 2.5 the second. With all weights 0 the first entry wins, and an empty table yields
        // ENEMY_NONE.
        float rand = totalWeight * Random.value;
        float acu = 0;
        for (int i = 0; i < enemiesSpawnTable.Count; i++)
        {
            acu += enemiesSpawnTable[i].weight;
            if (rand <= acu)
            {
                return enemiesSpawnTable[i].enemyId;
            }
        }

        return EnemyIds.ENEMY_NONE;
    }

    IEnumerator startSpawnerCoroutine(float delay)
    {
        // Uses scaled time, so the delay stretches or pauses with Time.timeScale.
        yield return new WaitForSeconds(delay);
        startSpawner();
    }

    public void initialize()
    {
        initializePool();
        initializeCapsule();
        reset();
    }

    public void reset()
    {
        // Setting the wave time to now lets the first wave start on the first active frame.
        _nextWaveTime = Time.time;
        _currentWave = 0;
        _currentEnemyCount = 0;
        _spawnedEnemyCount = 0;
        _failedSpawnCount = 0;
        _active = false;
        _isSpawnEnemiesCoroutineRunning = false;

        _enemyMaxColliderRadius = 1.1f;
    }

    public void startSpawner()
    {
        _active = true;
    }

    public void startSpawner(float delay)
    {
        StartCoroutine(startSpawnerCoroutine(delay));
    }

    public void stopSpawner()
    {
        _active = false;
    }

    public bool isActive()
    {
        return _active;
    }

    public float getSpawnerProgress()
    {
        // Share of all planned enemies that were spawned or failed. For 3 waves of 3 the total is
        // 9, so 4 spawned plus 1 failed gives 5/9. Infinite waves report 0.
        return numberOfWaves > 0
            ? (float)(_spawnedEnemyCount + _failedSpawnCount) / (numberOfWaves * numberOfEnemiesPerWave)
            : 0;
    }

    public float getKillEnemyProgress()
    {
        // Same total, minus those still alive: with 2 of those 5 alive it is 3/9.
        return numberOfWaves > 0
            ? (float)(_spawnedEnemyCount + _failedSpawnCount - _currentEnemyCount) / (numberOfWaves * numberOfEnemiesPerWave)
            : 0;
    }
}
