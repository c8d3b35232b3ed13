/*
 * Area objective completed by luring enemies into the area. Each update counts enemies in range,
 * capped at EnemiesToGather, and refreshes the top counter only when that count changes; progress
 * is count over target. ExplosionFinish launches the bomb, places a pooled explosion and kills
 * enemies near the area.
 */
using UnityEngine;

public class GatherHorde : AreaObjective
{
    [SerializeField]
    private GatherHordeSpecificData gatherHordeSpecificData;

    private int enemiesInRange;

    public override string LocalizedObjectiveName
    {
        // The localized name is a format string whose {0} receives EnemiesToGather.
        get { return string.Format(Localizer.Instance.getLocalizedText(ObjectiveName), gatherHordeSpecificData.EnemiesToGather); }
    }

    protected override void objectiveAwake()
    {
        base.objectiveAwake();

        enemiesInRange = 0;

        ObjectiveActivatedEvent += delegate ()
        {
            StartCoroutine(scaleTopDescriptionOnObjectiveActive());
        };

        ObjectiveCompletedEvent += scaleTopDescriptionOnObjectiveCompletedOrFail;
    }
    
    public void ExplosionFinish()
    {
        Rigidbody bombRigidBody = gatherHordeSpecificData.Bomb.GetComponent<Rigidbody>();
        bombRigidBody.isKinematic = false;
        // Makes the bomb physical and knocks it up and sideways; destroyBomb removes it 2 seconds
        // later.
        bombRigidBody.AddForce(new Vector3(10f, 15f, 10f), ForceMode.Impulse);
        Invoke("destroyBomb", 2f);

        GameObject explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_SCALEABLE_EXPLOSION);
        if(explosion)
            explosion.transform.position = transform.position;

        // The kill radius reaches 2 units past the area radius, catching enemies at the edge.
        LevelInfo.Instance.KillAllEnemiesInRangeByObjectiveExplosion(transform.position, GetAreaRadius() + 2f);
    }

    protected override void objectiveUpdate()
    {
        base.objectiveUpdate();

        if(IsObjectiveCompleted)
            return;

        int tempEnemyCount = Mathf.Clamp(LevelInfo.Instance.GetEnemiesCountInRange(transform.position, GetAreaRadius()), 0, gatherHordeSpecificData.EnemiesToGather);
        if(tempEnemyCount == enemiesInRange)
            return;
        enemiesInRange = tempEnemyCount;

        iTween.PunchScale(MissionController.Instance.TopObjectiveCounter.gameObject, Vector3.one / 2f, 0.25f);
        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
    }

    protected override void updateIndicatorStatus()
    {
        // Calls the base test directly, because this class's override only reports whether the
        // objective is active; the indicator shows while the player is outside.
        if(!base.isAnyPlayerInCircle())
        {
            ShouldShowIndicator = true;
            return;
        }

        base.updateIndicatorStatus();
    }

    protected override void updateTopCounter()
    {
        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
    }

    protected override void onPlayerDisabled()
    {
        scaleTopDescriptionOnObjectiveCompletedOrFail();
    }

    protected override void onPlayerEnabled()
    {
        updateTopCounter();
        StartCoroutine(scaleTopDescriptionOnObjectiveActive());
    }

    /// <summary>
    /// Replaces the position test: it reports presence whenever the objective is active.
    /// </summary>
    protected override bool isAnyPlayerInCircle()
    {
        return IsObjectiveActive;
    }

    protected override float updateObjectiveProgress()
    {
        return (float)enemiesInRange / (float)gatherHordeSpecificData.EnemiesToGather;
    }

    private void destroyBomb()
    {
        Destroy(gatherHordeSpecificData.Bomb);
    }

    private string getCounterString()
    {
        return enemiesInRange + "/" + gatherHordeSpecificData.EnemiesToGather;
    }
}
