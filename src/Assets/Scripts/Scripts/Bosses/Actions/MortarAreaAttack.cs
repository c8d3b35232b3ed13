/*
 * Fires a series of mortar shells timed by the boss animation. Each MortarShot animation event
 * spawns a shell under the weapon bone and an impact indicator on the ground. StartAction resets
 * the shot counter and starts actionCoroutine on LevelController. The coroutine plays the shooting
 * animation and waits until the events have fired NumberOfShots times. It then stops the animation
 * and ends the action half a second later. The first indicator lands near the target's predicted
 * spot, and later ones ring around it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "NewBossAction", menuName = "Config/BossActions/MortarAreaAttack")]
public class MortarAreaAttack : BossAction
{
  public int NumberOfShots = 5;

  /// <summary>
  /// Shared between mortarShot, which increments it, and the coroutine, which polls it; without
  /// animation events the action does not end.
  /// </summary>
  private int currentShotNumber = 0;
  private Coroutine mortarShotCoroutine;
  private Animator animator;
  private GameObject target;

  private Transform mortarBone;
  private Vector3 firstMortarTarget;

  public override void Initialize()
  { }

  public override void StartAction(GameObject parent, GameObject target = null)
  {
    animator = parent.GetComponent<Animator>();
    currentShotNumber = 0;
    this.target = target;
    // The weapon bone is looked up once and reused on later starts.
    if (mortarBone == null)
    {
      mortarBone = parent.transform.FindDeepChild("WeaponArm3");
    }
    mortarShotCoroutine = LevelController.Instance.StartCoroutine(actionCoroutine(parent, target));
  }

  IEnumerator actionCoroutine(GameObject parent, GameObject target = null)
  {
    animator.SetTrigger("ShootMortarOn");

    while (currentShotNumber < NumberOfShots)
    {
      yield return CoroutineUtils.General.WaitForEndOfFrame;
    }

    animator.SetTrigger("ShootMortarOff");
    yield return CoroutineUtils.General.WaitFor500Ms;
    callActionEnded();
  }

  void mortarShot()
  {
    GameObject mortarShot = Instantiate(Resources.Load("Prefabs/Weapons/MortarShot"), mortarBone) as GameObject;
    GameObject mortarIndicator = Instantiate(Resources.Load("Prefabs/Weapons/AreaAttackIndicator"), LevelController.Instance.transform) as GameObject;
    mortarIndicator.transform.position = calculateMortarTarget();
    // Incremented after calculateMortarTarget, which relies on it still being zero for the first
    // shot.
    currentShotNumber++;
  }

  private Vector3 calculateMortarTarget()
  {
    Vector3 result = Vector3.zero;
    if (currentShotNumber == 0)
    {
      /* First attack will be targeted on player. */
      MovementHandler targetMovement = target.GetComponent<MovementHandler>();
      /* We guess that player will go forward. */
      Vector3 predictedTargetMovement = targetMovement.speed * targetMovement.getDirectionVector();
      /* If player will move out while the shooting, we want to prevent him from escaping
       from the explosion, so we choose random position in area near the player. */
      float randomDirection = UnityEngine.Random.Range(0f, 360f);
      float distance = UnityEngine.Random.Range(1f, 2f);
      Vector3 randomArea = Quaternion.Euler(0, randomDirection, 0) * Vector3.forward * distance;

      Vector3 mortarTarget = target.transform.position + predictedTargetMovement + randomArea;
      result = mortarTarget;
      // Saved so every later shot is placed relative to this first impact.
      firstMortarTarget = mortarTarget;
    }
    else
    {
      /* Next attacks will be targeted in arround of first attack. */
      float distanceFromFirstAttack = UnityEngine.Random.Range(8f, 11f);
      // With 5 shots, each of the 4 later shots owns a 90 degree sector. Shot 2 falls between 45
      // and 135 degrees, 8 to 11 units from the first impact.
      float areaForOneShot = 360f / (NumberOfShots - 1);

      float angle = UnityEngine.Random.Range(-areaForOneShot * .5f, areaForOneShot * .5f) + areaForOneShot * (currentShotNumber - 1);
      Vector3 dir = Quaternion.Euler(0, angle, 0) * Vector3.forward;
      result = firstMortarTarget + dir * distanceFromFirstAttack;
    }
    return result;
  }

  public override void AnimationEvent(string param)
  {
    // Only the MortarShot event fires a shell; other names are ignored.
    if (param.Equals("MortarShot"))
    {
      mortarShot();
    }
  }

  public override void StopAction()
  {
    if (mortarShotCoroutine != null)
    {
      LevelController.Instance.StopCoroutine(mortarShotCoroutine);
    }
  }
}
