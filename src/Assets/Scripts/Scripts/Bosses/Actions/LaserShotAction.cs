/*
 * Plays a boss laser animation and spawns pooled bullets at random points along the laser, which
 * then fly off sideways. StartAction caches the animator, the laser bone and a hidden laser
 * effect, then starts actionCoroutine on LevelController. The HotLaserShot animation event
 * attaches and shows the effect, whose transform spawnBullet reads. The coroutine stops after 90
 * bullets or once the target angle passes 45 degrees, then hides the effect and calls
 * callActionEnded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/LaserShotAction")]
public class LaserShotAction : BossAction
{
  public PoolIds ProjectileId = PoolIds.POOLED_BOSS_DESERT_BULLET;
  public float BulletsSpeed = 5f;
  public float BulletDamage = 5f;

  private Coroutine laserShotCoroutine;
  private Animator animator;
  private Transform laserBone;
  private GameObject laserPrefab;
  private GameObject parent;
  private float scaledBulletDamage;

  public override void Initialize()
  {
    createPool(ProjectileId);
  }

  public override void StartAction(GameObject parent, GameObject target = null)
  {
    animator = parent.GetComponent<Animator>();
    if (laserBone == null)
    {
      laserBone = parent.transform.FindDeepChild("LaserEnd_L");
    }

    if (laserPrefab == null)
    {
      // Created once and kept hidden until HotLaserShot. StopAction destroys it, after which
      // Unity's null check reports null and the next start creates it again.
      laserPrefab = Instantiate(Resources.Load("Prefabs/Weapons/LaserEffect"), parent.transform) as GameObject;
      laserPrefab.SetActive(false);
    }

    this.parent = parent;
    scaledBulletDamage = BulletDamage * GameData.Instance.getDamageDifficultyMultiplier();
    // Damage scaling is fixed at start, so a difficulty change applies from the next run.
    laserShotCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
  }

  IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
  {
    animator.SetTrigger("LeftLaserOn");
    /* Wait for animation to proceed */
    yield return CoroutineUtils.General.WaitFor700Ms;

    // At 100 ms per bullet, the volley lasts at most about 9 seconds.
    for (int i = 0; i < 90; i++)
    {
      float angle = getParentTargetAngle(parent, target);
      if (Mathf.Abs(angle) > 45f)
      {
        break;
      }
      spawnBullet();
      yield return CoroutineUtils.General.WaitFor100Ms;
    }

    laserPrefab.SetActive(false);
    animator.SetTrigger("LeftLaserOff");
    callActionEnded();
  }

  public override void AnimationEvent(string param)
  {
    // The active check stops repeated events from re-parenting an effect already shown.
    if (param.Equals("HotLaserShot") && !laserPrefab.activeSelf)
    {
      laserPrefab.SetActive(true);
      laserPrefab.transform.SetParent(laserBone);
      laserPrefab.transform.localPosition = Vector3.zero;
      laserPrefab.transform.localRotation = Quaternion.identity;
    }
  }

  private void spawnBullet()
  {
    Vector3 lineStart = laserPrefab.transform.position;
    Vector3 lineEnd = laserPrefab.transform.position + laserPrefab.transform.rotation * new Vector3(0, 30f, 0);

    float laserLength = UnityEngine.Random.value;
    Vector3 spawnPos = Vector3.Lerp(lineStart, lineEnd, laserLength);

    Vector3 targetDelta = lineEnd - lineStart;

    float direction = UnityEngine.Random.value > 0.5f ? 1 : -1;

    // Bullets leave at right angles to the laser, left or right at random, aimed at a point 50
    // units away at height .5.
    Vector3 targetSpawnOffsetDelta = (Quaternion.Euler(0, 90 * direction, 0) * (targetDelta).normalized) * 50;
    Vector3 target = spawnPos + targetSpawnOffsetDelta;
    target.y = 0.5f;

    GameObject shottedBullet = ListConfig<PoolSpecs, PoolIds>.getFromPool(ProjectileId);
    shottedBullet.GetComponent<BulletHandler>().init(BulletsSpeed, 0f, scaledBulletDamage, DamageType.TYPE_DEFAULT, null);
    shottedBullet.transform.position = spawnPos;
    shottedBullet.GetComponent<MovementHandler>().setTarget(target);
  }

  public override void StopAction()
  {
    if (laserShotCoroutine != null)
    {
      LevelController.Instance.StopCoroutine(laserShotCoroutine);
    }

    if (laserPrefab != null)
    {
      Destroy(laserPrefab);
    }
  }
}
