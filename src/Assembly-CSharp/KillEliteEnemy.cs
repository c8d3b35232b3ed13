/*
 * Objective that spawns an elite at its position and a pack around it when activated, and
 * completes once the elite dies. objectiveStart totals the pack size and ensures enemy pools exist
 * before spawnEnemies runs.
 */
using System.Collections;
using UnityEngine;

public class KillEliteEnemy : Objective
{
    [SerializeField]
    private KillEliteEnemySpecificData killEliteEnemySpecificData;

    private bool killedElite;
    private int enemiesCount;
    private GameObject elite;

    protected override void objectiveStart()
    {
        base.objectiveStart();

        for(int i = 0; i < killEliteEnemySpecificData.packEnemies.Length; i++)
        {
            enemiesCount += killEliteEnemySpecificData.packEnemies[i].Count;
            ensureThatPoolExist(killEliteEnemySpecificData.packEnemies[i].EnemyId, killEliteEnemySpecificData.packEnemies[i].Count);
        }

        ensureThatPoolExist(killEliteEnemySpecificData.EliteId, 1);

        ObjectiveActivatedEvent += delegate ()
        {
            StartCoroutine(spawnEnemies());
        };
    }

    public override Vector3 GetIndicatorDestinationPosition()
    {
        if(elite)
            return elite.transform.position;

        return base.GetIndicatorDestinationPosition();
    }

    protected override float updateObjectiveProgress()
    {
        return killedElite ? 1f : 0f;
    }

    private void ensureThatPoolExist(EnemyIds enemyId, int poolSize)
    {
        EnemySpecs enemySpecs = ListConfig<EnemySpecs, EnemyIds>.getSpecs(enemyId);
        // A pool is created only when missing, sized to the request; an existing pool is left as
        // it is.
        if(!ListConfig<EnemySpecs, EnemyIds>.PoolExists(enemySpecs))
        {
            enemySpecs.poolSize = poolSize;
            ListConfig<EnemySpecs, EnemyIds>.AddNewElementsToPool(enemySpecs);
        }
    }

    private IEnumerator spawnEnemies()
    {
        ShouldShowIndicator = true;

        elite = SpawnerUtils.SpawnEnemy(transform.position, killEliteEnemySpecificData.EliteId, EnemyMode.Elite);
        if(elite)
        {
            HealthHandler healthHandler = elite.GetComponent<HealthHandler>();
            // The elite's death sets killedElite, which updateObjectiveProgress turns into
            // progress 1.
            healthHandler.addOnDeathCallback(new SimpleCallback(() => killedElite = true));
        }
        else
            Debug.LogError("Could not spawn Elite in KillEliteEnemy Objective. Unable to finish mission. Check why.");

        // Spawns in rounds while enemies remain. Each round takes fresh free spawn points around
        // the objective and places one enemy per point with a 50 ms gap. When a round leaves
        // enemies unspawned, the loop waits 5 seconds and tries again.
        int enemiesLeftToSpawn = enemiesCount;
        while(enemiesLeftToSpawn > 0)
        {
            var availableSpawns = SpawnerUtils.GetAvailableSpawns(transform.position, 3f, 1.5f);
            for(int i = 0; i < killEliteEnemySpecificData.packEnemies.Length; i++)
            {
                for(int j = 0; j < killEliteEnemySpecificData.packEnemies[i].Count; j++)
                {
                    if(availableSpawns.Count == 0)
                        break;
                    int spawnIndex = Random.Range(0, availableSpawns.Count);
                    // Only a non-null spawn counts against the remaining total; the point is
                    // removed either way.
                    GameObject enemyGameObject = SpawnerUtils.SpawnEnemy(availableSpawns[spawnIndex], killEliteEnemySpecificData.packEnemies[i].EnemyId);
                    if(enemyGameObject != null)
                        enemiesLeftToSpawn--;
                    availableSpawns.RemoveAt(spawnIndex);
                    yield return CoroutineUtils.General.WaitFor50Ms;
                }
            }

            if(enemiesLeftToSpawn > 0)
                yield return CoroutineUtils.General.WaitFor5000Ms;
        }
    }
}
