using UnityEngine;

/// <summary>
/// Counts kills that happen without the player being hit in between. Any hit while the objective is
/// active resets the count to zero. Progress is kills over enemiesToKill, and the top counter shows
/// both numbers.
/// </summary>
public class UninterruptedKills : Objective {
    [SerializeField] private int enemiesToKill;

    private int killCount;

    public override string LocalizedObjectiveName {
        get {
            // The localized name is a format string whose placeholder is filled with
            // enemiesToKill.
            return string.Format(Localizer.Instance.getLocalizedText(ObjectiveName), enemiesToKill);
        }
    }

    protected override void objectiveAwake() {
        base.objectiveAwake();
        updateTopCounter();

        ObjectiveActivatedEvent += () => StartCoroutine(scaleTopDescriptionOnObjectiveActive());
        ObjectiveCompletedEvent += scaleTopDescriptionOnObjectiveCompletedOrFail;

        // Only enemies spawned while the objective is active get a death callback, so earlier
        // spawns never count.
        SpawnerUtils.EnemySpawned += enemy => {
            var healthHandler = enemy.GetComponent<HealthHandler>();
            if (healthHandler && IsObjectiveActive) {
                healthHandler.addOnDeathCallback(() => {
                    if (!IsObjectiveActive || IsObjectiveCompleted)
                        return;

                    killCount++;
                    updateTopCounter();
                    iTween.PunchScale(MissionController.Instance.TopObjectiveCounter.gameObject, Vector3.one / 2.0f, 0.25f);
                });
            }
        };

        if (playerHealthHandler) {
            // A hit of any kind restarts the streak and flashes the counter.
            playerHealthHandler.AddOnHitCallback((x) => {
                if (!IsObjectiveActive) return;
                killCount = 0;
                updateTopCounter();
                iTween.PunchScale(MissionController.Instance.TopObjectiveCounter.gameObject, Vector3.one / 2.0f, 0.25f);
            });
        }
    }

    protected override void updateTopCounter() {
        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
    }

    protected override float updateObjectiveProgress() {
        return killCount / (float)enemiesToKill;
    }

    private string getCounterString() {
        return killCount + "/" + enemiesToKill;
    }
}
