/*
 * Runs an objective in which some spawned enemies carry meds that drop on death for the player to
 * collect. A pool of hidden meds, one per med to collect, is built up front. Spawn events pick
 * carriers by chance, and a carrier's death places the next pooled med at its body. Collect
 * callbacks count pickups and update the top counter. The objective arrow points to a visible med
 * first, then to a living carrier.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class PickupMedsFromEnemies : Objective {
    [SerializeField] private PickupMedsFromEnemiesSpecificData pickupMedsFromEnemiesSpecificData;

    /// <summary>
    /// Pickups so far. Progress is this divided by MedsToCollect.
    /// </summary>
    private int collectCount;
    private GameObject[] medsGameObjects;
    /// <summary>
    /// Enemies picked as carriers that are still alive. They are removed on death and when the
    /// objective completes.
    /// </summary>
    private System.Collections.Generic.List<GameObject> enemiesThatHaveDrop;
    /// <summary>
    /// Index of the next pooled med to place, which is also how many have dropped so far.
    /// </summary>
    private int spawnIndex;

    protected override void objectiveAwake() {
        base.objectiveAwake();
        collectCount = 0;
        prepareMedsPool();
        prepareEnemiesDeathCallback();
        updateTopCounter();

        ObjectiveActivatedEvent += () => StartCoroutine(scaleTopDescriptionOnObjectiveActive());
        ObjectiveCompletedEvent += scaleTopDescriptionOnObjectiveCompletedOrFail;
    }

    protected override void objectiveUpdate() {
        base.objectiveUpdate();
        ShouldShowIndicator = getCurrentIndicatorState();
    }

    protected override float updateObjectiveProgress() {
        return collectCount / (float)pickupMedsFromEnemiesSpecificData.MedsToCollect;
    }

    #region Arrow handling

    /// <summary>
    /// A visible med takes priority. Otherwise the first living carrier is the target, and failing
    /// both the base class decides.
    /// </summary>
    public override Vector3 GetIndicatorDestinationPosition() {
        foreach (var med in medsGameObjects)
            if (med && med.activeSelf)
                return med.transform.position;

        return enemiesThatHaveDrop.Count > 0 ? enemiesThatHaveDrop[0].transform.position : base.GetIndicatorDestinationPosition();
    }

    #endregion

    protected override void updateTopCounter() {
        MissionController.Instance.TopObjectiveCounter.text = getCounterString();
    }

    protected override void onPlayerDisabled() {
        scaleTopDescriptionOnObjectiveCompletedOrFail();
    }

    protected override void onPlayerEnabled() {
        updateTopCounter();
        StartCoroutine(scaleTopDescriptionOnObjectiveActive());
    }

    #region Setup Methods

    private void prepareMedsPool() {
        // One pool slot per med to collect, each from a randomly chosen prefab, kept inactive
        // until a carrier dies.
        medsGameObjects = new GameObject[pickupMedsFromEnemiesSpecificData.MedsToCollect];
        for (var index = 0; index < medsGameObjects.Length; index++) {
            medsGameObjects[index] = Instantiate(pickupMedsFromEnemiesSpecificData.MedsPrefabs[Random.Range(0, pickupMedsFromEnemiesSpecificData.MedsPrefabs.Length)]);
            medsGameObjects[index].SetActive(false);
            medsGameObjects[index].transform.parent = MissionController.Instance.transform;
            var collectHandler = medsGameObjects[index].GetComponent<CollectHandler>();
            if (collectHandler) {
                collectHandler.AddOnCollectCallback(() => {
                    collectCount++;
                    updateTopCounter();
                    iTween.PunchScale(MissionController.Instance.TopObjectiveCounter.gameObject, Vector3.one / 2.0f, 0.25f);
                });
            }
        }
    }

    private void prepareEnemiesDeathCallback() {
        enemiesThatHaveDrop = new System.Collections.Generic.List<GameObject>();
        
        // Each spawn is a candidate until all meds have dropped. It is kept with probability
        // MedDropChance: with 0.3 and a roll of 0.5, 0.3 < 0.5 and the enemy carries nothing.
        SpawnerUtils.EnemySpawned += enemy => {
            
            if (spawnIndex == pickupMedsFromEnemiesSpecificData.MedsToCollect) return;
            var dropChance = Random.value;
            if (pickupMedsFromEnemiesSpecificData.MedDropChance < dropChance) return;


            var healthHandler = enemy.GetComponent<HealthHandler>();
            if (!healthHandler) return;
            enemiesThatHaveDrop.Add(enemy);
            // The med is placed before the carrier leaves the list, as the callbacks are added in
            // that order.
            healthHandler.addOnDeathCallback(() => spawnMedCallback(enemy));
            healthHandler.addOnDeathCallback(() => enemiesThatHaveDrop.Remove(enemy));
            ObjectiveCompletedEvent += () => {
                enemiesThatHaveDrop.Remove(enemy);
            };
        };
    }

    #endregion

    #region Callback's

    /// <summary>
    /// Places the next pooled med 1.5 units up and to the side on each axis from the dead enemy.
    /// This happens only while the objective is active and not completed, and nothing is placed
    /// once the pool is used up.
    /// </summary>
    private void spawnMedCallback(GameObject enemy) {
        if (spawnIndex == pickupMedsFromEnemiesSpecificData.MedsToCollect || !medsGameObjects[spawnIndex])
            return;

        if (!IsObjectiveActive || IsObjectiveCompleted) return;
        medsGameObjects[spawnIndex].transform.position = enemy.transform.position + Vector3.one * 1.5f;
        medsGameObjects[spawnIndex].SetActive(true);
        spawnIndex++;
    }

    #endregion

    #region Utility Methods

    /// <summary>
    /// The indicator shows while any med lies on the ground, or while carriers live and the
    /// objective is still open.
    /// </summary>
    private bool getCurrentIndicatorState() {
        foreach (var med in medsGameObjects)
            if (med && med.activeSelf)
                return true;

        return enemiesThatHaveDrop.Count > 0 && !IsObjectiveCompleted;
    }

    private string getCounterString() {
        return collectCount + "/" + pickupMedsFromEnemiesSpecificData.MedsToCollect;
    }

    #endregion
}
