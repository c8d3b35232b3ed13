/*
 * Objective counting kills of enemies spawned through SpawnerUtils while it is active and not
 * completed. Progress is kills over enemiesToKill, and each kill punches and rewrites the top
 * counter.
 */
using UnityEngine;

public class KillXEnemies : Objective
{
    [SerializeField]
    private int enemiesToKill;

    private int killCount;

    public override string LocalizedObjectiveName
    {
        get
        { 
            // {0} in the localized format string receives enemiesToKill.
            return string.Format(Localizer.Instance.getLocalizedText(ObjectiveName), enemiesToKill);
        }
    }

    protected override float updateObjectiveProgress()
    {
        return (float)killCount / (float)enemiesToKill;
    }

    protected override void updateTopCounter()
    {
        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
    }

    protected override void onPlayerDisabled()
    {
        // While the player is disabled the top description is hidden as on completion; re-enabling
        // rewrites and shows it again.
        scaleTopDescriptionOnObjectiveCompletedOrFail();
    }

    protected override void onPlayerEnabled()
    {
        updateTopCounter();
        StartCoroutine(scaleTopDescriptionOnObjectiveActive());
    }

    protected override void objectiveAwake()
    {
        base.objectiveAwake();

        killCount = 0;

        // Hooks every enemy spawned after objectiveAwake, even before activation; the checks in
        // the death callback keep kills outside the active, uncompleted phase out of the count.
        SpawnerUtils.EnemySpawned += (GameObject enemy) =>
        {
            HealthHandler healthHandler = enemy.GetComponent<HealthHandler>();
            if(healthHandler)
            {
                healthHandler.addOnDeathCallback(delegate ()
                {
                    if(IsObjectiveActive && !IsObjectiveCompleted)
                    {
                        killCount++;
                        iTween.PunchScale(MissionController.Instance.TopObjectiveCounter.gameObject, Vector3.one / 2f, 0.25f);
                        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
                    }
                });
            }
        };

        ObjectiveActivatedEvent += delegate ()
        {
            StartCoroutine(scaleTopDescriptionOnObjectiveActive());
        };

        ObjectiveCompletedEvent += delegate ()
        {
            scaleTopDescriptionOnObjectiveCompletedOrFail();
        };
    }
    
    private string getCounterString()
    {
        return killCount + "/" + enemiesToKill;
    }
}
