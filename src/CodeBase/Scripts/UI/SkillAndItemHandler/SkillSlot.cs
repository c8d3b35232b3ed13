/*
 * Tracks one equipment skill slot: its cooldown, its limited number of concurrent uses and the
 * spawning of its item when the slot is pressed. init reads the equipment specs and must run
 * before Update, which reads _instances on every frame. activated chooses a placement, takes an
 * item from the pool and runs handleDropItem, which hands over to onDropComplete to place and
 * activate the item after the activation delay. Each use with a positive duration is kept as a
 * SkillInstance until its cooldown passes, and Update drives the cooldown fill, countdown text,
 * remaining-uses badge and button state from those instances. The static isAnyItemActive flag is
 * shared by all slots and blocks every one of them while a blocking item is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One use of a slot, stamped with the time it was made. When an older use expires, tempStamp and
/// ownCooldown restart this use's badge fill over its remaining cooldown; -1 means they are not set
/// yet.
/// </summary>
public class SkillInstance
{
    public float timestamp;
    public float tempStamp = -1;
    public float ownCooldown = -1;
    public GameObject skillObject;
    public bool isDead;

    public SkillInstance()
    {

    }
}

public class SkillSlot : MonoBehaviour
{
    public int skillIndex;
    public Image cooldownImage;
    public GameObject cooldownBase;
    public Image iconImage;
    public GameObject instanceCountBase;
    public Image instanceCountFill;
    public Text instanceCountText;
    public Text cooldownText;
    public EquipmentIds id;
    public HealthHandler playerHealthHandler;
    public Color cooldownIconColor;
    /// <summary>
    /// Shared by all slots. It is set when a blocking item is placed and cleared by any slot's
    /// Start or when a placement fails.
    /// </summary>
    public static bool isAnyItemActive = false;

    GameObject _skillOwner;
    float _cooldownTime, _skillDuration, _skillDelay;
    int _currentInstanceCount;
    int _maxInstanceCount;
    float _timestamp;
    /// <summary>
    /// Seconds of lockout shown after a use while other uses remain.
    /// </summary>
    float _durationBetweenUsages = 3f;
    List<SkillInstance> _instances;

    float _targetFillAmount;

    Button _button;
    bool _buttonInteractable;

    /// <summary>
    /// Starting at -1 forces the first text update.
    /// </summary>
    int _previousTimeDisplayed = -1;

    void Start()
    {
        _button = GetComponent<Button>();
        _buttonInteractable = true;

        // Any slot that starts clears the shared block for all slots.
        isAnyItemActive = false;
    }

    // Update is called once per frame
    void Update()
    {
        float cooldownPercent = 1;
        int timeDisplayed = _previousTimeDisplayed;

        // Single-use slots count down the full cooldown from the last use. Example: with a 20 s
        // cooldown, a use at 10 s and the time now 15 s, the fill is 5 / 20 = 0.25 and the text
        // shows 15.
        if (_maxInstanceCount == 1)
        {
            cooldownPercent = (Time.time - _timestamp) / _cooldownTime;
            if (cooldownPercent > 1)
            {
                cooldownPercent = 1;
            }

            timeDisplayed = (int)(_cooldownTime - (Time.time - _timestamp));
        }
        else if (_instances.Count == _maxInstanceCount)
        {
            cooldownPercent = (Time.time - _instances[0].timestamp) / _cooldownTime;
            timeDisplayed = (int)(_cooldownTime - (Time.time - _instances[0].timestamp));
        }
        else if (_instances.Count > 0)
        {
            cooldownPercent = (Time.time - _instances[_instances.Count - 1].timestamp) / _durationBetweenUsages;
            timeDisplayed = (int)(_durationBetweenUsages - (Time.time - _instances[_instances.Count - 1].timestamp));
        }

        // The text is rewritten only when the whole-second value changes, not on every frame.
        if( _previousTimeDisplayed != timeDisplayed )
        {
            if(cooldownText)
            {
                cooldownText.text = timeDisplayed.ToString();
            }

            _previousTimeDisplayed = timeDisplayed;
        }

        if (cooldownPercent > 1)
        {
            cooldownPercent = 1;
        }

        if (cooldownImage)
        {
            cooldownImage.fillAmount = cooldownPercent;
        }

        if (cooldownBase)
        {
            if (cooldownPercent >= 1)
            {
                if (cooldownBase.activeSelf)
                {
                    cooldownBase.SetActive(false);
                }

                iconImage.color = Color.white;
            }
            else
            {
                if (!cooldownBase.activeSelf)
                {
                    cooldownBase.SetActive(true);
                }

                iconImage.color = cooldownIconColor;
            }
        }

        // Walking backward stops RemoveAt from shifting entries that have not been checked yet.
        // When a use expires, the entry that moves into its index gets a fresh tempStamp and an
        // ownCooldown equal to its remaining cooldown. With a 30 s cooldown, a timestamp of 25 and
        // the time now 41, that is 30 - 16 = 14 s.
        for (int i = _instances.Count - 1; i >= 0; --i)
        {
            if (Time.time - _instances[i].timestamp > _cooldownTime)
            {
                updateInstanceCount(-1);
                _instances.RemoveAt(i);

                if (_instances.Count > i)
                {
                    _instances[i].tempStamp = Time.time;
                    _instances[i].ownCooldown = _cooldownTime - (_instances[i].tempStamp - _instances[i].timestamp);
                }
            }
        }

        if (instanceCountFill)
        {
            if (_instances.Count > 0)
            {
                // The badge fill runs from 0 to 1 over the oldest use's remaining cooldown if that
                // use was restarted, and over the full cooldown otherwise.
                if (_instances[0].tempStamp != -1)
                {
                    _targetFillAmount = (Time.time - _instances[0].tempStamp) / (_instances[0].ownCooldown);
                }
                else
                {
                    _targetFillAmount = (Time.time - _instances[0].timestamp) / (_cooldownTime);
                }

                instanceCountFill.fillAmount = _targetFillAmount;
            }
            else
            {
                instanceCountFill.fillAmount = 1;
            }
        }

        // External disabling wins; otherwise the button is off only while all uses are taken.
        if (_button)
        {
            if (_buttonInteractable)
            {
                if (_instances.Count == _maxInstanceCount)
                {
                    _button.interactable = false;
                }
                else
                {
                   _button.interactable = true;
                }
            }
            else
            {
                _button.interactable = false;
            }
        }
    }

    /// <summary>
    /// Measures from the last use. init sets _timestamp to -10000, so a fresh slot is not in
    /// cooldown.
    /// </summary>
    public bool isInCooldown()
    {
        return Time.time - _timestamp < _cooldownTime;
    }

    public void setButtonInteractable(bool interactable)
    {
        _buttonInteractable = interactable;
    }

    /// <summary>
    /// Reads the cooldown, duration, delay and number of uses from specs. With null specs, only the
    /// count text is refreshed.
    /// </summary>
    public void init(EquipmentSpecs specs, GameObject skillOwner)
    {
        if (specs != null)
        {
            _skillOwner = skillOwner;

            _cooldownTime = specs.GetCooldown();

            _skillDuration = specs.Duration;
            //check the modifier type of the skill and modify the duration
            SkillUpgradeType upgradeType = GameData.Instance.getSkills().DurationIncreaseUpgrade;
            // An owned duration upgrade replaces the base duration rather than adding to it.
            if (specs.Skill.HasUpgradeType(upgradeType))
            {
                _skillDuration = specs.Skill.GetSkillValue(upgradeType);
            }

            // The passive reduction is a percentage applied to the activation delay. A value of 20
            // gives a multiplier of 0.8, which turns a 5 s delay into 4 s.
            float cooldownReductionItems = GameData.Instance.getSkillValue(GameData.Instance.getSkills().PassiveDecreaseItemsCooldown.Id);
            float itemCooldownReductionMultiplier = 1.0f - (cooldownReductionItems / 100f);
            _skillDelay = specs.ActivationDelay * itemCooldownReductionMultiplier;
            _maxInstanceCount = specs.NumberOfUses;
            _instances = new List<SkillInstance>();

            if(instanceCountBase != null)
            {
                // The uses badge is hidden for single-use slots.
                if (_maxInstanceCount == 1)
                {
                    instanceCountBase.SetActive(false);
                }
                else
                {
                    instanceCountBase.SetActive(true);
                }
            }

            if(iconImage != null)
            {
                iconImage.sprite = specs.Skill.Icon;
            }

            id = specs.id;
            _timestamp = -10000;
        }

        updateInstanceCount(0);
    }

    public void setSkillDelay(float delay)
    {
        _skillDelay = delay;
    } 

    /// <summary>
    /// Keeps the in-use count at 0 or above and shows the remaining uses. With 3 uses and 1 taken,
    /// the text is 2.
    /// </summary>
    void updateInstanceCount(int amount)
    {
        _currentInstanceCount += amount;
        if (_currentInstanceCount < 0)
        {
            _currentInstanceCount = 0;
        }

        if (instanceCountText)
        {
            instanceCountText.text = string.Empty + (_maxInstanceCount - _currentInstanceCount);
        }
    }

    public int getInstanceCount()
    {
        return _currentInstanceCount;
    }

    /// <summary>
    /// Nothing happens while another slot's blocking item is active, while this slot's cooldown
    /// overlay is showing, or while the player is dead or inactive.
    /// </summary>
    public void activated()
    {
        if (!isAnyItemActive)
        {
            if (cooldownBase == null || (!cooldownBase.activeSelf && !playerHealthHandler.isDead() && playerHealthHandler.gameObject.activeInHierarchy))
            {
                GameObject obj = ListConfig<EquipmentSpecs, EquipmentIds>.getFromPool(id);
                // This pooled object stays inactive and serves here only for its owner, its
                // blocking flag and its spawn positions. The drop coroutine takes its own object
                // from the pool.
                obj.SetActive(false);
                Activatable item = obj.GetComponent<Activatable>();
                item.setOwner(_skillOwner);
                if (item.isBlockingOtherActivations())
                {
                    isAnyItemActive = true;
                }

                Vector3[] positions = item.getSpawnPosition();
                Vector3? placementPosition = null;

                // A dropped item takes the first candidate position where a sphere cast of radius
                // 0.5, starting 3 units above and going 5 units down, hits only TerrainPlane
                // colliders. A cast that hits nothing also passes.
                if (item.dropFromOrbit)
                {
                    for (int positionIndex = 0; !placementPosition.HasValue && positionIndex < positions.Length; positionIndex++)
                    {
                        RaycastHit[] hitPoints = Physics.SphereCastAll(new Ray(positions[positionIndex] + Vector3.up * 3, Vector3.down), 0.5f, 5f);
                        int terrainLayer = LayerMask.NameToLayer("TerrainPlane");

                        placementPosition = positions[positionIndex];

                        for (int hitPointIndex = 0; hitPointIndex < hitPoints.Length; hitPointIndex++)
                        {
                            if (hitPoints[hitPointIndex].collider.gameObject.layer != terrainLayer)
                            {
                                placementPosition = null;
                                break;
                            }
                        }
                    }
                }
                else if (positions.Length > 0)
                {
                    placementPosition = positions[0];
                }

                // Without a placement the block is lifted, and no use, timestamp or count is
                // recorded.
                if (placementPosition == null)
                {
                    isAnyItemActive = false;
                    return;
                }

                _timestamp = Time.time;
                updateInstanceCount(1);

                if (item.dropFromOrbit)
                {
                    // A beacon marks the landing spot and is given the activation delay.
                    GameObject beacon = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_ITEM_BEACON);
                    beacon.transform.position = placementPosition.Value;

                    ItemBeacon beaconComp = beacon.GetComponent<ItemBeacon>();
                    beaconComp.init(_skillDelay);
                }

                SkillInstance skillInstance = new SkillInstance();

                // Only uses with a duration are tracked. The instance is still passed on so the
                // coroutines can store the spawned object in it.
                if(_skillDuration > 0)
                {
                    skillInstance.isDead = false;
                    skillInstance.timestamp = Time.time;
                    _instances.Add(skillInstance);
                }

                StartCoroutine(handleDropItem(_skillDelay, item.dropFromOrbit, placementPosition.Value, skillInstance));

                GameData.Instance.recordItemUsed(skillIndex);
            }
        }
    }

    /// <summary>
    /// After the delay, takes an item from the pool when none was given, resets its IResetable
    /// children if the item asks for that, then places and activates it. activate receives the end
    /// time, or -1 when the skill has no duration.
    /// </summary>
    IEnumerator onDropComplete(float delay, Activatable item, Vector3 position, SkillInstance inst)
    {
        yield return new WaitForSeconds(delay);
        if (item == null)
        {
            GameObject newObj = ListConfig<EquipmentSpecs, EquipmentIds>.getFromPool(id);
            item = newObj.GetComponent<Activatable>();
            inst.skillObject = newObj;
        }

        if(item.resetOnDropComplete)
        {
            IResetable[] resetables = item.GetComponentsInChildren<IResetable>();
            for (int i = 0; i < resetables.Length; i++)
            {
                resetables[i].reset();
            }
        }

        item.gameObject.transform.position = position;
        item.gameObject.SetActive(true);

        float endTime = -1;
        if( _skillDuration > 0 )
        {
            endTime = Time.time + _skillDuration;
        }

        item.activate(endTime);

        // Dropped items have their LineRenderer turned off once they land.
        LineRenderer lr = item.GetComponent<LineRenderer>();
        if (lr && item.dropFromOrbit)
        {
            lr.enabled = false;
        }
    }


    /// <summary>
    /// After the activation delay, a dropped item starts 100 units above its target and tweens down
    /// over 0.5 s before onDropComplete activates it; other items are activated at once.
    /// </summary>
    IEnumerator handleDropItem(float delay, bool isDropped, Vector3 position, SkillInstance inst)
    {
        yield return new WaitForSeconds(delay);
        if(isDropped)
        {
            GameObject obj = ListConfig<EquipmentSpecs, EquipmentIds>.getFromPool(id);
            Activatable item = obj.GetComponent<Activatable>();
            inst.skillObject = obj;

            float dropDuration = 0.5f;
    
            item.gameObject.SetActive(true);
            item.gameObject.transform.position = position + Vector3.up * 100;
            iTween.MoveTo(item.gameObject, position, dropDuration);

            StartCoroutine(onDropComplete(dropDuration, item, position, inst));
        }
        else
        {
            StartCoroutine(onDropComplete(0, null, position, inst));
        }


    }
}
