using UnityEngine;

/// <summary>
/// Runs an area objective in which a shaking object releases bandages for the player to collect. A
/// pool of hidden bandages is built at wake-up. When the objective starts, shake begins a
/// self-repeating loop: a burst of short position and rotation punches, each calling shake again
/// when it completes, then a random pause and one bandage. Collect callbacks count pickups toward
/// progress.
/// </summary>
public class ToiToi : AreaObjective {
    [SerializeField] private ToiToiSpecificData toiToiSpecificData;

    /// <summary>
    /// The counters are bytes, so BandagesToPick and shake counts must stay below 256.
    /// </summary>
    private byte collectCount;
    private byte currentBandageIndex;
    private byte currentShakeIndex;
    private byte shakeMaxIndex;

    private GameObject[] bandageGameObjects;

    protected override void objectiveAwake() {
        base.objectiveAwake();

        collectCount = 0;
        currentBandageIndex = 0;
        currentShakeIndex = 0;
        shakeMaxIndex = 0;

        prepareBandagesPool();

        ObjectiveStartedEvent += shake;
    }

    protected override float updateObjectiveProgress() {
        return collectCount / (float)toiToiSpecificData.BandagesToPick;
    }

    #region Setup Methods
    /// <summary>
    /// The bandages are children of this objective and stay inactive until spawnBandage places
    /// them.
    /// </summary>
    private void prepareBandagesPool() {
        bandageGameObjects = new GameObject[toiToiSpecificData.BandagesToPick];
        for (var index = 0; index < toiToiSpecificData.BandagesToPick; index++) {
            bandageGameObjects[index] = Instantiate(toiToiSpecificData.BandagePrefab);
            bandageGameObjects[index].SetActive(false);
            bandageGameObjects[index].transform.parent = transform;

            var collectHandler = bandageGameObjects[index].GetComponent<CollectHandler>();
            if (collectHandler)  {
                collectHandler.AddOnCollectCallback(() => {
                    collectCount++;
                });
            }
        }
    }
    #endregion

    #region Toi Toi shake methods
    
    /// <summary>
    /// The first call finds both indices at 0 and so spawns a bandage at once. After that a burst
    /// of 3 to 7 punches, from the integer Random.Range with its upper bound excluded, is followed
    /// by a 0.5 to 2 s pause and the next bandage. The loop stops once the objective fails or
    /// completes.
    /// </summary>
    private void shake() {
        if (IsObjectiveFailed || IsObjectiveCompleted)
            return;

        if (currentShakeIndex == shakeMaxIndex) {
            currentShakeIndex = 0;
            shakeMaxIndex = (byte)Random.Range(3, 8);
            Invoke("shake", Random.Range(0.5f, 2.0f));

            spawnBandage();
        }
        else {
            var amountVector = new Vector3(Random.Range(-1.5f, 1.5f), 1.5f);
            // The tilt follows the sideways punch: an x of 1 gives a z rotation of -50.
            var rotationVector = new Vector3(0, amountVector.y, -amountVector.x * 50.0f);

            iTween.PunchPosition(toiToiSpecificData.ToiToi, iTween.Hash("amount", amountVector, "time", 0.1f));
            // The oncomplete callback calls shake by name on this object, which chains the next
            // punch.
            iTween.PunchRotation(toiToiSpecificData.ToiToi, iTween.Hash("amount", rotationVector, "time", 0.1f, "oncomplete", "shake", "oncompletetarget", gameObject));

            currentShakeIndex++;
        }
    }

    /// <summary>
    /// Places the next pooled bandage at the spawn point, only while the objective is active and
    /// not completed, until the pool is used up.
    /// </summary>
    private void spawnBandage() {
        if (currentBandageIndex == toiToiSpecificData.BandagesToPick || !bandageGameObjects[currentBandageIndex])
            return;

        if (IsObjectiveActive && !IsObjectiveCompleted) {
            bandageGameObjects[currentBandageIndex].transform.position = toiToiSpecificData.SpawnTransform.position;
            bandageGameObjects[currentBandageIndex].SetActive(true);
            currentBandageIndex++;
        }
    }

    #endregion
}
