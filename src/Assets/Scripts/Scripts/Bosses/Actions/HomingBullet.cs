/*
 * Fires one or more fanned volleys of pooled bullets from a boss at its target. StartAction fixes
 * the difficulty-scaled damage for the run and starts actionCoroutine on LevelController. For each
 * PatternBulletsCount entry, the coroutine fires one volley through generateSpreadBulletsPattern
 * and waits ShootInterval, then calls callActionEnded. Initialize must create the pool before
 * bullets are drawn, and StopAction halts the coroutine through the same LevelController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewBossAction", menuName = "Config/BossActions/HomingBulletsShootAction")]
public class HomingBulletsShootAction : BossAction
{
  /// <summary>
  /// Each entry is one volley's bullet count: {3, 5} fires 3, waits, fires 5, waits again, then
  /// ends.
  /// </summary>
  public int[] PatternBulletsCount = new int[] { 3 };
  public PoolIds ProjectileId = PoolIds.POOLED_HOMING_BULLET;
  public float BulletsSpeed = 6f;
  public float ShootInterval = 1f;
  public float BulletSpawnDistance = 4f;
  public float AngularSpread = 15f;
  public float BulletDamage = 6f;

  Coroutine bulletShootCoroutine;
  float scaledBulletDamage;

  void generateSpreadBulletsPattern(GameObject parent, GameObject target, int count)
  {
    // With no target, the bullets aim at and home on the parent itself.
    target = target == null ? parent : target;
    for (int i = 0; i < count; i++)
    {
      GameObject shootedBullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
      shootedBullet.GetComponent<BulletHandler>().init(BulletsSpeed, 0f, scaledBulletDamage, DamageType.TYPE_DEFAULT, parent.gameObject);
      // Centres the fan on the aim line: count 3 with spread 15 gives angles -15, 0 and 15
      // degrees.
      float angle = i * AngularSpread - AngularSpread * (count - 1) * .5f;
      Vector3 direction = Quaternion.Euler(0, angle, 0) * (target.transform.position - parent.transform.position);
      Vector3 spawnPosition = parent.transform.position + direction.normalized * BulletSpawnDistance;
      // Bullets always spawn at height .5, whatever the parent's height.
      spawnPosition.y = .5f;
      shootedBullet.transform.position = spawnPosition;
      MovementHandler movement = shootedBullet.GetComponent<MovementHandler>();
      if (movement)
      {
        movement.setTarget(target);
      }
    }
  }

  public override void Initialize()
  {
    createPool(ProjectileId);
  }

  public override void StartAction(GameObject parent, GameObject target = null)
  {
    scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
    bulletShootCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
  }

  IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
  {
    WaitForSeconds WFS = new WaitForSeconds(ShootInterval);


    for (int shotIndex = 0; shotIndex < PatternBulletsCount.Length; shotIndex++)
    {
      generateSpreadBulletsPattern(parent, target, PatternBulletsCount[shotIndex]);
      yield return WFS;
    }

    callActionEnded();
  }

  public override void AnimationEvent(string param) { }

  public override void StopAction()
  {
    if (bulletShootCoroutine != null)
    {
      LevelController.Instance.StopCoroutine(bulletShootCoroutine);
    }
  }
}
