/*
 * Drops pooled pickups in a ring. Start makes sure a pool exists for one randomly chosen id. After
 * activate(owner), Update spawns once the health handler reports death, then kills it, or once
 * onTimer seconds have passed, then deactivates this object. reset() stops this until the next
 * activate.
 */
using UnityEngine;

public class SpawnItems : MonoBehaviour, IResetable {
    public PoolIds[] spawnIds;
    public int count;
    [Range(0f, 1f)]
    public float chance;
    public float spawnForce;
    [Tooltip("If > 0 will spawn & deactivate on timer")]
    public float onTimer;
    public bool onDeath;
    public Skill countIncreaseSkill;        //ENDLESS_BATTLE

    private HealthHandler _healthHandler;
    private float _startTimeStamp;
    private bool _isActivated;
    private bool isPoolCreated;
    private GameObject _owner;

    private void Start() {
        _healthHandler = GetComponent<HealthHandler>();

        // Generic death is turned off so that this component spawns the items before calling kill.
        if (onDeath && _healthHandler && _healthHandler.useGenericDeath) {
            Debug.LogWarning("Disabled useGenericDeath on healthHandler. SpawnItems will take care of destroy!");
            _healthHandler.useGenericDeath = false;
        }

                PoolIds selectedPoolId = Utils.randomFromArray(spawnIds);
                PoolSpecs poolSpecs = ListConfig<PoolSpecs, PoolIds>.getSpecs(selectedPoolId);      //GETTING THE POOLSPECS

                // A missing pool is created with its initial size.
                if (!ListConfig<PoolSpecs, PoolIds>.PoolExists(poolSpecs))                          //IF POOL DOESN'T EXIST, WE ADD NEW ELEMENTS TO POOL (initialPoolSize)
                {
                    poolSpecs.poolSize = poolSpecs.initialPoolSize;
                    ListConfig<PoolSpecs, PoolIds>.AddNewElementsToPool(poolSpecs);                //CREATING THE POOL BASED ON THE POOLSIZE
                }

        isPoolCreated = true;
    }

    private void Update() {
        if (!_isActivated) {
            return;
        }

        if (onDeath && _healthHandler && _healthHandler.isDead()) {
            spawnItems();
            _healthHandler.kill();
        }

        // The timer counts from activate; zero or less turns it off.
        if (onTimer > 0 && Time.time - _startTimeStamp > onTimer) {
            spawnItems();
            gameObject.SetActive(false);
        }
    }

    public void activate(GameObject inOwner) {
        _owner = inOwner;
        _startTimeStamp = Time.time;
        _isActivated = true;
    }

    private void spawnItems() {
        int realCount = getCount();
        // A chance of 1 always spawns; one id is picked for the whole ring.
        if (realCount > 0 && Random.value <= chance) {
            PoolIds selectedPoolId = Utils.randomFromArray(spawnIds);
            // A count of 4 gives 90° steps around the up axis.
            float angleStep = 360 / realCount;
            for (int i = 0; i < realCount; i++) {
                // Adding up to a horizontal direction tilts it 45° upward; step 90° gives
                // (0.707,0.707,0). The item is placed 1.5 units out and pushed the same way.
                Vector3 randomDir = (Quaternion.AngleAxis(angleStep * i, Vector3.up) * Vector3.forward + Vector3.up).normalized;
                GameObject pickable = ListConfig<PoolSpecs, PoolIds>.getFromPool(selectedPoolId);
                pickable.transform.position = transform.position + randomDir * 1.5f;

                if (pickable.GetComponent<Rigidbody>()) {
                    pickable.GetComponent<Rigidbody>().AddForce(randomDir * spawnForce);
                }

                if (pickable.GetComponent<SelfExploder>()) {
                    // Exploding pickups are given the spawner's owner.
                    pickable.GetComponent<SelfExploder>().assignOwner(_owner);
                }
            }
        }
    }

    #region IResetable Implementation
    public void reset() {
        _isActivated = false;
    }
    #endregion

    public int getCount() {                                                                     //ENDLESS_BATTLE
        // With a skill set, the count comes from the skill's value in GameData, rounded; otherwise
        // the serialized count is used.
        if (countIncreaseSkill)
            return Mathf.RoundToInt(GameData.Instance.getSkillValue(countIncreaseSkill.Id, 0, GameData.Instance.getSkills().CountIncreaseUpgrade));
        return count;
    }

}
