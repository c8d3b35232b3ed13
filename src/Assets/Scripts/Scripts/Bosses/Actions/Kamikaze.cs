/*
 * Sends a self-exploding enemy at its target and draws a circle around it showing how close it is
 * to blast range. StartAction finds the DistanceLineIndicator renderer and the SelfExploder on the
 * parent. It ends at once if the target is already within MinTargetDistance. Otherwise it starts
 * two LevelController coroutines: one waits for the parent's TargetChaseHandler to reach the
 * target and then explodes, and the other redraws the circle every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/KamikazeAction")]
public class KamikazeAction : BossAction
{
  public float MinTargetDistance = 1.5f;
  public float DelayBeforeExplode;

  Coroutine movementCoroutine;
  TargetChaseHandler targetChaseHandler;

  LineRenderer distanceIndicator;
  SelfExploder exploder;
  bool shouldExploded;

  public override void Initialize()
  {
  }

  public override void StartAction(GameObject parent, GameObject target = null)
  {
    LineRenderer[] lineRenderers = parent.GetComponentsInChildren<LineRenderer>();
    exploder = parent.GetComponent<SelfExploder>();
    for (int i = 0; i < lineRenderers.Length; i++)
    {
      // The indicator is matched by object name; if no child has that name, the field keeps
      // whatever it held before.
      if (lineRenderers[i].gameObject.name.Equals("DistanceLineIndicator"))
      {
        distanceIndicator = lineRenderers[i];
      }
    }
    float distance = DistanceToTarget(parent, target);
    if (distance <= MinTargetDistance)
    {
      callActionEnded();
      return;
    }
    // The chase handler is taken from the parent as it stands; this action neither adds nor
    // configures it.
    targetChaseHandler = parent.GetComponent<TargetChaseHandler>();
    movementCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
    LevelController.Instance.StartCoroutine(updateLineRenderer(parent, target));
  }

  float DistanceToTarget(GameObject parent, GameObject target)
  {
    float distance = Vector3.Distance(parent.transform.position, target.transform.position);
    return distance;
  }

  public override void StopAction()
  {
  }

  public override void AnimationEvent(string param) { }

  IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
  {
    WaitForSeconds delayBeforeExplode = new WaitForSeconds(DelayBeforeExplode);
    while (true)
    {
      // Checked every 200 ms. The action is reported ended before the DelayBeforeExplode wait, so
      // the boss can move on while the fuse runs.
      if (targetChaseHandler.hasReachedTarget() && targetChaseHandler.hasTarget())
      {
        callActionEnded();
        shouldExploded = true;
        yield return delayBeforeExplode;
        exploder.explode();
        break;
      }
      else
      {
        yield return CoroutineUtils.General.WaitFor200Ms;
      }
    }
  }

  IEnumerator updateLineRenderer(GameObject parent, GameObject target = null)
  {
    while (true)
    {
      // Radius is r*r/d capped at r: with damage radius 3 at distance 9, the circle is 1, and it
      // reaches full size 3 once within 3 units.
      float radius = Mathf.Min(exploder.getDamageRadius() / DistanceToTarget(parent, target) * exploder.getDamageRadius(), exploder.getDamageRadius());
      distanceIndicator.positionCount = 36;
      if (shouldExploded == true)
      {
        radius = exploder.getDamageRadius();
      }
      distanceIndicator.SetPositions(Utils.getCirclePoints(parent.transform.position, radius, 36));
      yield return CoroutineUtils.General.WaitForEndOfFrame;
    }
  }
}
