/*
 * Area objective in which a truck wanders to random points while the player is in its circle,
 * dropping a food pickup at a fixed interval; collecting pickups advances progress. Food objects
 * are created inactive in objectiveAwake, each with a callback that bumps collectCount and
 * rewrites the top counter. objectiveUpdate picks a destination by sphere-casting in a random
 * direction, turns toward it and moves only once it faces it. The truck accelerates while the
 * circle is active and brakes otherwise. The indicator points at the first spawned pickup that is
 * still active.
 */
using UnityEngine;

public class EscapingFoodTruck : AreaObjective
{
    [SerializeField]
    private EscapeFoodSpecificData escapeFoodSpecificData;

    private Vector3 currentDestination;

    private int collectCount;
    private int spawnIndex;
    private GameObject[] foodGameObjects;
    private float nextPickupTimer;
    private float currentSpeed;
    /// <summary>
    /// Bitmask of the Default and TerrainPlane layers, used by the sphere cast to find obstacles.
    /// </summary>
    private int terrainMask;
    private Rigidbody rigidbody;

    protected override void objectiveAwake()
    {
        base.objectiveAwake();

        ObjectiveActivatedEvent += delegate ()
        {
            ShouldShowIndicator = true;
            currentDestination = transform.position;
            // Reseeds Unity's global random generator from time and frame count, so wander paths
            // differ between runs.
            Random.InitState((int)Time.time + Time.renderedFrameCount);
        };

        terrainMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("TerrainPlane");

        collectCount = 0;
        spawnIndex = 0;
        nextPickupTimer = 0f;
        currentSpeed = 0f;
        rigidbody = GetComponent<Rigidbody>();

        initializeFoodObjects();

        ObjectiveActivatedEvent += delegate ()
        {
            StartCoroutine(scaleTopDescriptionOnObjectiveActive());
        };

        ObjectiveCompletedEvent += scaleTopDescriptionOnObjectiveCompletedOrFail;
    }

    protected override void objectiveUpdate()
    {
        base.objectiveUpdate();

        // Once every pickup has been dropped, the truck stops steering and moving.
        if(spawnIndex == escapeFoodSpecificData.FoodToCollectCount)
            return;

        float sqrDistance = (currentDestination - transform.position).sqrMagnitude;
        // Repicks until the destination is at least sqrt(8), about 2.83 units, away. A hit closer
        // than that, such as a wall right ahead, makes the loop try another direction.
        while(sqrDistance < 8f)
        {
            Vector2 randomVector = Random.insideUnitCircle;
            Vector3 newDirection = new Vector3(randomVector.x, 0f, randomVector.y);

            RaycastHit raycastHit;
            // The cast starts at height 1 with radius 0.5 and reaches 150 units. A hit gives the
            // hit point flattened to y 0; otherwise the destination is a point 150 units out.
            if(Physics.SphereCast(new Vector3(transform.position.x, 1f, transform.position.z), 0.5f, newDirection, out raycastHit, 150f, terrainMask))
                currentDestination = new Vector3(raycastHit.point.x, 0f, raycastHit.point.z);
            else
                currentDestination = transform.position + newDirection * 150f;
            sqrDistance = (currentDestination - transform.position).sqrMagnitude;
        }

        Quaternion targetRotation = Quaternion.LookRotation(currentDestination - transform.position, Vector3.up);

        if(isCircleActive)
        {
            nextPickupTimer += Time.deltaTime;
            // Speed rises by TruckAcceleration per second up to MaxTruckSpeed; for example,
            // acceleration 2 and max 6 reach full speed after 3 seconds.
            currentSpeed = Mathf.Clamp(currentSpeed + Time.deltaTime * escapeFoodSpecificData.TruckAcceleration, 0f, escapeFoodSpecificData.MaxTruckSpeed);
            if(nextPickupTimer >= escapeFoodSpecificData.FoodSpawnInterval)
            {
                nextPickupTimer = 0f;
                // spawnIndex advances by one per drop and stays below the array length, because
                // the early return stops updates once every pickup is out.
                foodGameObjects[spawnIndex].transform.position = escapeFoodSpecificData.FoodSpawnTransform.position;
                foodGameObjects[spawnIndex++].SetActive(true);
            }
        }
        else
        {
            currentSpeed = Mathf.Clamp(currentSpeed - Time.deltaTime * escapeFoodSpecificData.TruckAcceleration, 0f, escapeFoodSpecificData.MaxTruckSpeed);
        }

        // Turns first and moves only when within 0.3 degrees of the target heading, so the truck
        // never drives sideways.
        if(Quaternion.Angle(transform.rotation, targetRotation) > 0.3f)
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.deltaTime * 2.5f);
        else
            rigidbody.MovePosition(rigidbody.position + (currentDestination - transform.position).normalized * Time.deltaTime * currentSpeed);
    }

    private void OnDrawGizmos()
    {
        if(IsObjectiveActive)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, currentDestination);
        }
    }

    public override Vector3 GetIndicatorDestinationPosition()
    {
        // Only pickups already dropped are checked; destroyed ones read as false through Unity's
        // object null check.
        for(int i = 0; i < spawnIndex; i++)
        {
            if(foodGameObjects[i] && foodGameObjects[i].activeSelf)
                return foodGameObjects[i].transform.position;
        }

        return base.GetIndicatorDestinationPosition();
    }

    protected override float updateObjectiveProgress()
    {
        return (float)collectCount / (float)escapeFoodSpecificData.FoodToCollectCount;
    }

    protected override void updateIndicatorStatus()
    {
        for(int i = 0; i < spawnIndex; i++)
        {
            if(foodGameObjects[i] && foodGameObjects[i].activeSelf)
            {
                ShouldShowIndicator = true;
                return;
            }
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

    private void initializeFoodObjects()
    {
        // One pickup per food to collect, each a random prefab from FoodPrefabsToCollect, parked
        // inactive under MissionController until dropped.
        foodGameObjects = new GameObject[escapeFoodSpecificData.FoodToCollectCount];
        for(int i = 0; i < escapeFoodSpecificData.FoodToCollectCount; i++)
        {
            foodGameObjects[i] = Instantiate(escapeFoodSpecificData.FoodPrefabsToCollect[Random.Range(0, escapeFoodSpecificData.FoodPrefabsToCollect.Length)], Vector3.zero, Quaternion.identity);
            foodGameObjects[i].SetActive(false);
            foodGameObjects[i].transform.parent = MissionController.Instance.transform;
            CollectHandler collectHandler = foodGameObjects[i].GetComponent<CollectHandler>();
            collectHandler.AddOnCollectCallback(delegate()
            {
                collectCount++;
                iTween.PunchScale(MissionController.Instance.TopObjectiveCounter.gameObject, Vector3.one / 2f, 0.25f);
                MissionController.Instance.TopObjectiveCounter.text = getCounterString();
            });
        }
    }

    private string getCounterString()
    {
        return collectCount + "/" + escapeFoodSpecificData.FoodToCollectCount;
    }
}
