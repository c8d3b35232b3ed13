/*
 * Area objective completed by killing a spawner's wave. On start it reads the wave size, switches
 * the spawner on when the objective activates, and counts each death through the spawner's
 * callback; progress is kills over wave size.
 */
using UnityEngine;

public class DestroySwarm : AreaObjective
{
    [SerializeField]
    private ObjectiveEnemySpawner spawner;

    private int killCount;
    private int enemiesCount;
    private bool killedAnyEnemy;

    protected override void objectiveStart()
    {
        base.objectiveStart();

        killCount = 0;
        enemiesCount = spawner.GetEnemiesPerWaveCount();
        killedAnyEnemy = false;

        ObjectiveActivatedEvent += () =>
        {
            spawner.SetSpawnerActive(true);
        };

        spawner.AddOnDeathCallback(delegate ()
        {
            killCount++;
            killedAnyEnemy = true;
        });
    }

    public override Vector3 GetIndicatorDestinationPosition()
    {
        GameObject anyEnemy = spawner.GetAnyEnemy();
        // While any enemy is alive the indicator points at it; otherwise the base target is used.
        if(anyEnemy)
            return anyEnemy.transform.position;

        return base.GetIndicatorDestinationPosition();
    }

    protected override void updateIndicatorStatus()
    {
        GameObject anyEnemy = spawner.GetAnyEnemy();
        if(anyEnemy)
        {
            ShouldShowIndicator = true;
            return;
        }

        base.updateIndicatorStatus();
    }

    protected override float updateObjectiveProgress()
    {
        return (float)killCount / (float)enemiesCount;
    }

    /// <summary>
    /// Replaces the position test with kills: it turns true after the first kill and stays true.
    /// </summary>
    protected override bool isAnyPlayerInCircle()
    {
        return killedAnyEnemy;
    }
}
