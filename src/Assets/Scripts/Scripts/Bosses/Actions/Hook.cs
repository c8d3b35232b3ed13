/*
 * Launches a fan of pooled hooks from a boss toward its target. If a hook catches the player, it
 * drags the player along the hook while the attack and skill buttons are disabled. StartAction
 * sets up and starts every hook through installAndStartHooks, and separately schedules endAction.
 * endAction reports the action ended after SpreadDuration plus ShrinkDuration, whether or not
 * anything was grabbed. A grab runs playerGrabbedEffect on LevelController until that hook's line
 * renderer deactivates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/HookAction")]
public class HookAction : BossAction
{
  [Header("Hook length and speed settings")]
  [Range(10, 50)]
  [Tooltip("This means how long should hook be at the end of spreading.")]
  public float SpreadDistance = 20f;
  [Range(0.01f, 3)]
  [Tooltip("This means how fast hook should spread out to the given spread distance.")]
  public float SpreadDuration = 0.5f;
  [Range(0.1f, 3f)]
  [Tooltip("This means how fast hook should shrink to the end of shrinking position. This position is relative to Grab Distance.")]
  public float ShrinkDuration = 0.5f;
  [Range(0, 50)]
  [Tooltip("This shouldn't be higher than the SpreadDistance. This means how far from the begining grabbing shrinking end.")]
  public float GrabDistance;

  public GameObject Hook;
  public int HooksCount;
  public float AngularSpread = 10f;
  public PoolIds ProjectileId = PoolIds.POOLED_HOOK;

  void installAndStartHooks(GameObject parent, GameObject target)
  {

    /* Get direction to target and ignore height */
    Vector3 parentToTarget = target.transform.position - parent.transform.position;
    // Zeroing y before normalizing keeps the fan horizontal even when boss and target stand at
    // different heights.
    parentToTarget.y = 0;
    parentToTarget.Normalize();

    for (int i = 0; i < HooksCount; i++)
    {
      GameObject hookGameObject = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);

      // With 3 hooks and 10 degrees of spread, the hooks leave at -10, 0 and 10 degrees around the
      // aim direction.
      float angle = i * AngularSpread - AngularSpread * (HooksCount - 1) * .5f;
      Vector3 direction = Quaternion.AngleAxis(angle, Vector3.up) * parentToTarget;

      HookMovement hookMovement = hookGameObject.GetComponentInChildren<HookMovement>();
      // Settings are pushed before StartSpreading so the hook moves with this asset's values.
      hookMovement.SetSpreadingDistance(SpreadDistance);
      hookMovement.SetSpreadingDuration(SpreadDuration);
      hookMovement.SetShrinkingDuration(ShrinkDuration);
      hookMovement.SetGrabDistance(GrabDistance);

      hookMovement.StartSpreading(parent, direction);
      hookMovement.OnPlayerGrab += renderer =>
      {
        LevelController.Instance.StartCoroutine(playerGrabbedEffect(renderer, target, parent));
        // Clearing the delegate after the first grab keeps this hook from starting the pull effect
        // again.
        hookMovement.OnPlayerGrab = null;
      };
    }
  }

  public override void Initialize()
  {
    createPool(ProjectileId);
  }

  public override void StartAction(GameObject parent, GameObject target = null)
  {
    // Without a target, the hooks aim at the parent itself.
    target = target == null ? parent : target;
    installAndStartHooks(parent, target);
    LevelController.Instance.StartCoroutine(endAction());
  }

  IEnumerator endAction()
  {
    /* Wait for spreading and shrinking end */
    yield return new WaitForSeconds(SpreadDuration + ShrinkDuration);
    callActionEnded();
  }

  IEnumerator playerGrabbedEffect(LineRenderer renderer, GameObject target, GameObject parent)
  {
    Rigidbody targetRigidBody = target.GetComponent<Rigidbody>();
    // Both objects are looked up by name on each grab, so the scene must contain AttackButton and
    // ActionButtons.
    Button attackButton = GameObject.Find("AttackButton").GetComponent<Button>();
    GameObject actionButtonsContainer = GameObject.Find("ActionButtons");
    List<SkillSlot> skillSlots = new List<SkillSlot>();

    // Only children carrying a SkillSlot are collected; the same list is disabled now and
    // re-enabled after the pull.
    for (int i = 0; i < actionButtonsContainer.transform.childCount; i++)
    {
      SkillSlot slot = actionButtonsContainer.transform.GetChild(i).GetComponent<SkillSlot>();

      if (slot)
      {
        skillSlots.Add(slot);
      }
    }

    for (int i = 0; i < skillSlots.Count; i++)
    {
      skillSlots[i].setButtonInteractable(false);
    }

    attackButton.interactable = false;

    // The pull lasts as long as the hook's renderer object stays active.
    while (renderer.gameObject.activeSelf)
    {
      if (renderer.positionCount > 0)
      {
        Vector3 lastPoint = renderer.transform.TransformPoint(renderer.GetPosition(renderer.positionCount - 1));
        // The lerp factor grows with distance: 2 units away at a 0.02 s frame gives t = 0.2, so
        // the target covers a fifth of the gap, and farther targets move faster.
        Vector3 newTargetPosition = Vector3.Lerp(targetRigidBody.position, lastPoint, Time.deltaTime * Vector3.Distance(targetRigidBody.position, lastPoint) * 5);
        // Only x and z follow the hook; the body keeps its own height.
        newTargetPosition.y = targetRigidBody.position.y;
        targetRigidBody.MovePosition(newTargetPosition);
      }
      yield return null;
    }

    attackButton.interactable = true;
    for (int i = 0; i < skillSlots.Count; i++)
    {
      skillSlots[i].setButtonInteractable(true);
    }
  }

  public override void AnimationEvent(string param) { }
  public override void StopAction() { }
}
