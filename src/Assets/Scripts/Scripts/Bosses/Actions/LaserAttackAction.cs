using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks the target's start position with a line and a growing circle, then explodes there and
/// damages friendly health handlers within EndRadius.
/// </summary>
[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/LaserAttackAction")]
public class LaserAttackAction : BossAction
{
  public GameObject LineRendererPrefab;
  public Material LineRendererMaterial;
  public Color LineColor;
  public float ExpandingDuration;
  public float EndRadius;
  public PoolIds ProjectileId = PoolIds.POOLED_SCALEABLE_EXPLOSION;
  public float Damage;

  GameObject laserGameObject;
  GameObject circleGameObject;

  LineRenderer laserLineRenderer;
  LineRenderer circleLineRenderer;

  Vector3 radiusPosition;

  Coroutine coroutine;

  public override void Initialize()
  {
    createPool(ProjectileId);
  }

  public override void StartAction(GameObject parent, GameObject target = null)
  {
    // A null target falls back to the parent.
    target = target == null ? parent : target;
    /* We set y to .1f as we want to draw line at the floor level.
      This prevent z fightning. */
    radiusPosition = target.transform.position;
    radiusPosition.y = .1f;
    laserGameObject = Instantiate(LineRendererPrefab);

    laserLineRenderer = laserGameObject.GetComponent<LineRenderer>();
    laserLineRenderer.startColor = LineColor;
    laserLineRenderer.endColor = LineColor;
    // The line starts 2 units from the parent toward the marked point. The loop recomputes this
    // start each frame so it follows the parent.
    laserLineRenderer.SetPosition(0, parent.transform.position + (radiusPosition - parent.transform.position).normalized * 2);
    // The end point stays fixed, so a target moving afterwards does not shift the explosion.
    laserLineRenderer.SetPosition(1, new Vector3(target.transform.position.x, .1f, target.transform.position.z));
    /* Needs to be set after SetPosition. In other case LineRenderer may try to fill not initialized positionCount.
      What may cause exception in Update method. */
    laserLineRenderer.positionCount = 2;

    circleGameObject = Instantiate(LineRendererPrefab);
    circleLineRenderer = circleGameObject.GetComponent<LineRenderer>();
    circleLineRenderer.startColor = LineColor;
    circleLineRenderer.endColor = LineColor;

    coroutine = LevelController.Instance.StartCoroutine(startLaserAttack(parent, target));
  }

  IEnumerator startLaserAttack(GameObject parent, GameObject target)
  {
    float _startTimestamp = Time.time;
    circleLineRenderer.positionCount = 32;

    while (Time.time - _startTimestamp <= ExpandingDuration)
    {
      /* Calculate value from 0 to 1 to determine how much of expansion did happened. */
      float progress = ((Time.time - _startTimestamp) / ExpandingDuration);
      laserLineRenderer.SetPosition(0, parent.transform.position + (radiusPosition - parent.transform.position).normalized * 2);

      // Width grows linearly from 0 to 0.1. Halfway through ExpandingDuration it is 0.05.
      float lineWidth = progress * 0.1f;
      laserLineRenderer.startWidth = laserLineRenderer.endWidth = lineWidth;

      circleLineRenderer.SetPositions(Utils.getCirclePoints(radiusPosition, Mathf.Lerp(0, EndRadius, progress), 31));

      yield return null;
    }

    Destroy(circleGameObject);
    Destroy(laserGameObject);

    // The explosion comes from the pool created in Initialize.
    GameObject explosion = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);

    explosion.transform.position = radiusPosition;
    /* Multiply explosion by 1.5 to get better visual effect. */
    explosion.transform.localScale = Vector3.one * EndRadius * 1.5f;

    /* Getting objects - we don't need destructibles, as we have radius damage which destroyes them. */
    List<ObjectInfo> objs = LevelInfo.Instance.getObjectsInArea(explosion.transform.position, EndRadius);

    for (int i = 0; i < objs.Count; i++)
    {
      // Only friendly health handlers take damage; objects without a health handler are skipped.
      if (objs[i].healthHandler)
      {
        if (objs[i].healthHandler.type == HealthType.TYPE_FRIENDLY)
        {
          objs[i].healthHandler.getHit(1000 * Vector3.one, Damage, DamageType.TYPE_DEFAULT, parent);
        }
      }
    }

    // Cleared before ending, so a later StopAction does not touch this finished coroutine.
    coroutine = null;
    callActionEnded();
  }

  public override void AnimationEvent(string param) { }

  /// <summary>
  /// Removes both marker objects. An explosion that has already spawned is left alone.
  /// </summary>
  public override void StopAction()
  {
    if (coroutine != null)
    {
      LevelController.Instance.StopCoroutine(coroutine);
    }
    if (circleGameObject)
    {
      Destroy(circleGameObject);
    }
    if (laserGameObject)
    {
      Destroy(laserGameObject);
    }
  }
}
