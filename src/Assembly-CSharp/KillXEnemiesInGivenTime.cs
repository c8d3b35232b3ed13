/*
 * Kill-count objective with a repeating time window: kills add up while it is active, and whenever
 * givenTime seconds pass without completion the count and timer restart. The top counter is
 * rewritten every update with kills, target and whole seconds remaining.
 */
using UnityEngine;

public class KillXEnemiesInGivenTime : Objective
{
    [SerializeField]
    private int enemiesToKill;
    [SerializeField, Tooltip("Given time in seconds")]
    private float givenTime;

    private int killCount;
    private float startTimeStamp;

    public override string LocalizedObjectiveName
    {
        get
        {
            // {0} receives enemiesToKill and {1} receives givenTime.
            return string.Format(Localizer.Instance.getLocalizedText(ObjectiveName), enemiesToKill, givenTime);
        }
    }

    protected override void objectiveAwake()
    {
        base.objectiveAwake();

        killCount = 0;

        // Only kills while the objective is active and uncompleted count; the counter text itself
        // is refreshed each frame by objectiveUpdate.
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
                    }
                });
            }
        };

        ObjectiveActivatedEvent += delegate ()
        {
            // The first window starts at activation.
            startTimeStamp = Time.time;
        };

        // Fills the counter text once at awake, before any window has begun.
        updateTopCounter();

        ObjectiveActivatedEvent += delegate ()
        {
            StartCoroutine(scaleTopDescriptionOnObjectiveActive());
        };

        ObjectiveCompletedEvent += scaleTopDescriptionOnObjectiveCompletedOrFail;
    }

    protected override void objectiveUpdate()
    {
        // Example: givenTime 30 and activation at t=10 reset the count at t=40, t=70 and so on
        // until completion.
        if(!IsObjectiveCompleted && Time.time >= startTimeStamp + givenTime)
        {
            startTimeStamp = Time.time;
            killCount = 0;
            iTween.PunchScale(MissionController.Instance.TopObjectiveCounter.gameObject, Vector3.one / 2f, 0.25f);
        }
        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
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
        scaleTopDescriptionOnObjectiveCompletedOrFail();
    }

    protected override void onPlayerEnabled()
    {
        updateTopCounter();
        StartCoroutine(scaleTopDescriptionOnObjectiveActive());
    }

    private string getCounterString()
    {
        // Seconds left are truncated by the int cast, so 12.9 shows as 12s.
        return killCount + "/" + enemiesToKill + "  " + (int)(startTimeStamp + givenTime - Time.time) + "s";
    }
}
