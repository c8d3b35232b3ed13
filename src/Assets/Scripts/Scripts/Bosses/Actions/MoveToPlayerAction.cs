/*
 * Moves a boss to within TargetDistance of its target by adding a TargetChaseHandler with fixed
 * settings and driving the WalkFrontBack animator parameter. StartAction returns early through
 * callActionEnded when the target is already near. Otherwise actionCoroutine, hosted by
 * LevelController, raises WalkFrontBack to 1 over half a second and waits each frame until the
 * distance check passes. It then lowers the parameter to 0 over another half second, destroys the
 * handler and ends the action. StopAction cuts this short and removes the handler too.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/MoveToPlayerAction")]
public class MoveToPlayerAction : BossAction
{
  public float TargetDistance = 8f;
  public float MinimumHearableMovementDistance = 30f;

  Animator animator;
  Coroutine movementCoroutine;
  float LastStepMovementTime;
  float MinimumTimeToNextMovementStep = 0.35f;
  TargetChaseHandler targetChaseHandler;
  GameObject _parent;

  public override void Initialize()
  {

  }

  public override void StartAction(GameObject parent, GameObject target = null)
  {
    _parent = parent;
    float distance = Vector3.Distance(parent.transform.position, target.transform.position);
    if (distance <= TargetDistance)
    {
      callActionEnded();
      return;
    }

    animator = parent.GetComponent<Animator>();

    // A new component for each run; it is destroyed at the end of the run and on StopAction.
    targetChaseHandler = parent.AddComponent<TargetChaseHandler>();
    // Chase settings are fixed here rather than exposed on the asset, speed included.
    targetChaseHandler.speed = 2f;
    targetChaseHandler.maxDistance = 1f;
    targetChaseHandler.minDistance = -1f;
    targetChaseHandler.timeCompensationLimit = .5f;
    targetChaseHandler.maxTimeCompensation = 4f;
    targetChaseHandler.maxAngleDelta = 45f;
    targetChaseHandler.minMovementTime = .25f;
    targetChaseHandler.requireLineOfSight = false;
    targetChaseHandler.setTarget(target);
    movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
  }

  IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
  {
    /* Start damping movement animation */
    float animDampTime = .5f;
    float currentAnimDampTime = 0f;
    float startAnimValue = animator.GetFloat("WalkFrontBack");
    while (true)
    {
      currentAnimDampTime += Time.deltaTime;
      // Mathf.Clamp with the value as its own lower bound acts as a cap at animDampTime.
      currentAnimDampTime = Mathf.Clamp(currentAnimDampTime, currentAnimDampTime, animDampTime);
      // Linear blend toward 1 from wherever the parameter was: from 0, a quarter second in gives
      // 0.5.
      animator.SetFloat("WalkFrontBack", startAnimValue + currentAnimDampTime / animDampTime * (1f - startAnimValue));
      if (Mathf.Abs(animDampTime - currentAnimDampTime) < 0.0001f)
      {
        animator.SetFloat("WalkFrontBack", 1f);
        break;
      }
      yield return CoroutineUtils.General.WaitForEndOfFrame;
    }
    /* Move towards player */
    while (true)
    {
      float distanceToTarget = Vector3.Distance(parent.transform.position, target.transform.position);
      // Checked once per frame; a target moving away keeps this loop waiting.
      if (distanceToTarget <= TargetDistance)
      {
        break;
      }
      yield return CoroutineUtils.General.WaitForEndOfFrame;
    }

    /* Stop damping movement animation */
    animDampTime = .5f;
    currentAnimDampTime = 0;
    while (true)
    {
      currentAnimDampTime += Time.deltaTime;
      currentAnimDampTime = Mathf.Clamp(currentAnimDampTime, currentAnimDampTime, animDampTime);
      // Falls linearly from 1 to 0 over half a second, whatever the value was before.
      animator.SetFloat("WalkFrontBack", 1f - currentAnimDampTime / animDampTime);
      if (Mathf.Abs(animDampTime - currentAnimDampTime) < 0.0001f)
      {
        animator.SetFloat("WalkFrontBack", 0f);
        break;
      }
      yield return CoroutineUtils.General.WaitForEndOfFrame;
    }
    /* Destroy chase behaviour */
    Destroy(targetChaseHandler);
    callActionEnded();
  }

  public override void AnimationEvent(string param)
  {
  }

  public override void StopAction()
  {
    // A null coroutine means no run has started one, so there is nothing to remove.
    if (movementCoroutine != null)
    {
      Destroy(targetChaseHandler);
      LevelController.Instance.StopCoroutine(movementCoroutine);
    }
  }
}
