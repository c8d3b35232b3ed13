/*
 * Plays a melee attack on the player as a one-off object. Start locks the player (god mode, no
 * attacks, no tap-to-move, skill buttons off), binds this object to a hand bone, fires the attack
 * animation and schedules the rest. A coroutine spawns the begin prefab after a delay.
 * EndAnimation unlocks the player after AnimationLengthSeconds, and EndPrefabSpawn spawns the end
 * prefab after SpawnEndPrefabAfterSeconds. Whichever of these two timed calls runs later destroys
 * the object and clears SkillSlot.isAnyItemActive. activate only plays the sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MaleeSkill : Activatable
{
    [Header("Runtime references (dont set)")]
    public GameObject RuntimePioneerLeftHand;
    public GameObject RuntimePioneerRightHand;
    /// <summary>
    /// Seconds after Start before the begin prefab appears; it is used only when
    /// PrefabSpawnedOnBegin is set.
    /// </summary>
    public float BeginPrefabSpawnDelay;
    /// <summary>
    /// WeaponRotation and WeaponOffset are applied in the hand bone's local space after parenting.
    /// </summary>
    public Vector3 WeaponRotation;
    public Vector3 WeaponOffset;

    [Header("Properties (may be set)")]
    [Tooltip("Set name of bone to bind weapon to")]
    public string PioneerLeftHandPivotName = "Biped_Shadow:LMiddle1";
    [Tooltip("Set name of bone to bind weapon to")]
    public string PioneerRightHandPivotName = "Biped_Shadow:RMiddle1";

    [Tooltip("Set arm, from attack will be introduced")]
    public MaleeHand AttackFrom = MaleeHand.Right;
    /// <summary>
    /// Both and None leave the object's parent unchanged in Start, so the local offset, scale and
    /// rotation apply to its spawn parent instead.
    /// </summary>
    public enum MaleeHand { Left, Right, Both, None };

    [Tooltip("Pioneer trigger parameter that will trigger attack")]
    public string AttackAnimationTriggerName = "PutNameFromAnimatorHere";
    public float AnimationLengthSeconds = 2f;
    public float SpawnEndPrefabAfterSeconds = 1f;
    public float WeaponScale = 1f;
    [Header("Additional effects")]
    [Tooltip("Prefab (with additional logic) that will be spawned on the begin of the hit")]
    public GameObject PrefabSpawnedOnBegin;
    [Tooltip("If checked, the above prefab will be spawned as child of skill gameobject")]
    public bool ShouldParentBeginPrefab;
    [Tooltip("Forward/backward offset related to pioneer transform, to spawn prefab with")]
    public float PrefabSpawnedOnBeginFrontOffset = 1f;
    [Tooltip("Prefab (with additional logic) that will be spawned on the end of the hit")]
    public GameObject PrefabSpawnedOnEnd;
    [Tooltip("If checked, the above prefab will be spawned as child of skill gameobject")]
    public bool ShouldParentEndPrefab;
    [Tooltip("Forward/backward offset related to pioneer transform, to spawn prefab with")]
    public float PrefabSpawnedOnEndFrontOffset = 1f;

    private Animator playerAnimator;
    private GameObject playerObject;
    private bool playingAnim = false;
    private GameObject weapon;
    private MovementHandler playerMovement;
    private AttackHandler attackHandler;
    private TapToMove tapToMoveHandler;
    private HealthHandler healthHandler;

    public override void deactivate()
    {
        
    }

    public override void activate(float end)
    {
        if (activatedSound != SoundIds.SOUND_NONE)
        {
            AudioManager.Instance.playSound(activatedSound);
        }
    }

    public override Vector3[] getSpawnPosition()
    {
        return new Vector3[] { Vector3.zero };
    }

    public override bool isBlockingOtherActivations()
    {
        return true;
    }

    protected virtual void Start()
    {
        playerObject = LevelController.Instance.player;
        playerMovement = playerObject.GetComponent<MovementHandler>();
        // The bone names must match the player's rig, because the search results are dereferenced
        // directly.
        RuntimePioneerLeftHand = playerObject.transform.FindDeepChild(PioneerLeftHandPivotName).gameObject;
        RuntimePioneerRightHand = playerObject.transform.FindDeepChild(PioneerRightHandPivotName).gameObject;
        weapon = playerObject.transform.FindDeepChild("weapon").gameObject;
        playerAnimator = playerObject.GetComponent<Animator>();
        attackHandler = playerObject.GetComponent<AttackHandler>();
        tapToMoveHandler = playerObject.GetComponent<TapToMove>();
        healthHandler = playerObject.GetComponent<HealthHandler>();
        // Only EndAnimation undoes these locks, so the player stays invulnerable and cannot attack
        // or move until it runs.
        healthHandler.setGodMode(true);
        attackHandler.preventAttacks = true;
        tapToMoveHandler.setEnabled(false);
        tapToMoveHandler.stop(true);
        LevelController.Instance.SetAllSkillsInteractable(false);

        if (AttackFrom == MaleeHand.Right)
        {
            transform.SetParent(RuntimePioneerRightHand.transform);
        }
        else if (AttackFrom == MaleeHand.Left)
        {
            transform.SetParent(RuntimePioneerLeftHand.transform);
        }
        transform.localPosition = WeaponOffset;
        transform.localScale = Vector3.one * WeaponScale;
        transform.localRotation = Quaternion.Euler(WeaponRotation);
        
        playerAnimator.SetTrigger(AttackAnimationTriggerName);
        // The Hands layer is muted for the attack, and EndAnimation sets it back to 1 and shows
        // the weapon again.
        playerAnimator.SetLayerWeight(playerAnimator.GetLayerIndex("Hands"), 0f);
        playingAnim = true;
        weapon.SetActive(false);
        // Invoke calls methods by name, so renaming EndAnimation or EndPrefabSpawn breaks these
        // calls without a compile error. For example, a length of 2 and an end-prefab time of 1
        // run EndPrefabSpawn at 1 s and then EndAnimation, which destroys the object, at 2 s.
        Invoke("EndAnimation", AnimationLengthSeconds);
        Invoke("EndPrefabSpawn", SpawnEndPrefabAfterSeconds);

        if (PrefabSpawnedOnBegin != null)
        {
                StartCoroutine(SpawnBeginPrefab(BeginPrefabSpawnDelay));
        }
    }

    IEnumerator SpawnBeginPrefab(float delay)
    {
        yield return new WaitForSeconds(delay);

        GameObject beginEffect = Instantiate(PrefabSpawnedOnBegin);

        if (ShouldParentBeginPrefab)
        {
            beginEffect.transform.SetParent(transform);
            beginEffect.transform.localPosition = Vector3.zero;
        }
        else
        {
            beginEffect.transform.position = transform.position; //sets position
        }

        // The offset is added after placement in both branches, so a parented effect also shifts
        // along the player's forward direction in world space.
        beginEffect.transform.position += playerObject.transform.forward * PrefabSpawnedOnBeginFrontOffset;

        // Facing uses the player's forward with its y part removed, which keeps the effect level.
        beginEffect.transform.forward = new Vector3(playerObject.transform.forward.x, 0f, playerObject.transform.forward.z);
    }

    void ChangeTimeScale(float val)
    {
        Time.timeScale = val;
    }

    void EndAnimation()
    {
        playerAnimator.SetLayerWeight(playerAnimator.GetLayerIndex("Hands"), 1f);
        playingAnim = false;
        weapon.SetActive(true);
        attackHandler.preventAttacks = false;
        healthHandler.setGodMode(false);
        tapToMoveHandler.setEnabled(true);
        LevelController.Instance.SetAllSkillsInteractable(true);
        // Destroying here only when the animation timer is the later one keeps the object alive
        // for EndPrefabSpawn. Destroy is deferred to the end of the frame, so the flag below is
        // still cleared.
        if (AnimationLengthSeconds >= SpawnEndPrefabAfterSeconds)
        {
            Destroy(gameObject);
            SkillSlot.isAnyItemActive = false;
        }
    }

    void EndPrefabSpawn()
    {
        // The end prefab is skipped if the player is dead by then, and unlike the begin prefab it
        // is not turned to face the player's direction.
        if (PrefabSpawnedOnEnd != null && !LevelController.Instance.player.GetComponent<HealthHandler>().isDead())
        {
            GameObject endEffect = Instantiate(PrefabSpawnedOnEnd);

            if (ShouldParentEndPrefab)
            {
                endEffect.transform.SetParent(transform);
                endEffect.transform.localPosition = Vector3.zero;
            }
            else
            {
                endEffect.transform.position = transform.position; //sets position
            }

            endEffect.transform.position += playerObject.transform.forward * PrefabSpawnedOnEndFrontOffset; ;
            
        }
        if(AnimationLengthSeconds < SpawnEndPrefabAfterSeconds) //this goes in tessera case, we need that 2 lines there.
        {
            Destroy(gameObject);
            SkillSlot.isAnyItemActive = false;
        }
    }
}
