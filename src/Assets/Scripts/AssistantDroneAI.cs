/*
 * Drone that collects collectibles near itself each frame and runs a once-per-cycle loop while
 * enabled. Each cycle it chases a collectible if one is near, or else wanders to a random point
 * near the player. It also rotates its model to a random right-angle pose and fires a fan of three
 * electric bullets at the nearest living hostile within 9 units. Bullet damage is computed once in
 * Awake from the drone skill and the damage upgrade level.
 */
using System.Collections;
using UnityEngine;

public class AssistantDroneAI : MonoBehaviour
{
  public Transform ModelTransform;
  public Skill DroneSkill;

  private TargetChaseHandler targetChaseHandler;
  private float damage;

  private void Awake()
  {
    // Read once, so upgrades bought later do not change this drone's damage until it is created
    // again.
    damage = DroneSkill.GetSkillValue(GameData.Instance.getSkills().DamageIncreaseUpgrade);
    targetChaseHandler = GetComponent<TargetChaseHandler>();
  }

  private void Update()
  {
    bool foundObject = CollectibleHandler.CollectCollectiblesCloseToObject(this.gameObject);
    if (foundObject)
    {
      checkForCollectibles();
    }
  }

  void OnEnable()
  {
    // Started on every enable; Unity stops the loop when the object is disabled.
    StartCoroutine(checkForCollectibles());
  }

  private IEnumerator checkForCollectibles()
  {
    while (true) {
      CollectibleHandler targetCollectible = findCollectible();
      GameObject targetEnemy = getPotentialTarget(9);
      if (targetCollectible != null) {
        // Distance limits of 0.5 make the drone fly right onto the collectible.
        targetChaseHandler.minDistance = 0.5f;
        targetChaseHandler.maxDistance = 0.5f;
        targetChaseHandler.setTarget(targetCollectible.gameObject);
      }
      else {
        // With no collectible it keeps 3–4 units from a random point up to 5 units off the player
        // on X and Z, chosen again each cycle.
        targetChaseHandler.minDistance = 3;
        targetChaseHandler.maxDistance = 4;
        Vector3 offset = new Vector3(Random.Range(-5f, 5f), 0, Random.Range(-5f, 5f));
        targetChaseHandler.setTarget(LevelController.Instance.player.transform.position + offset);
      }

      rotateMesh();

      if (targetEnemy) {
        generateElectricDischarge(targetEnemy, 3);
      }

      // One pass per wait of CoroutineUtils.General.WaitFor1000Ms.
      yield return CoroutineUtils.General.WaitFor1000Ms;
    }
  }

  /// <summary>
  /// Returns the closest active, living hostile within maxDistance, or null when there is none.
  /// </summary>
  private GameObject getPotentialTarget(float maxDistance)
  {
    var objects = LevelInfo.Instance.getObjectsInArea(this.transform.position, maxDistance);
    GameObject closestGameObject = null;
    float closestDistance = float.MaxValue;

    for (int i = 0; i < objects.Count; i++) {
      if (objects[i].healthHandler != null) {
        if (objects[i].healthHandler.type == HealthType.TYPE_HOSTILE) {
          if (objects[i].obj.activeSelf) {
            if (!objects[i].healthHandler.isDead()) {
              var distanceToUnit = Vector3.Distance(objects[i].obj.transform.position, this.transform.position);
              if (distanceToUnit < closestDistance) {
                closestDistance = distanceToUnit;
                closestGameObject = objects[i].obj;
              }
            }
          }
        }
      }
    }
    return closestGameObject;
  }

  private void rotateMesh() {
    // The integer Range(0, 4) gives 0–3, so each axis ends at 0, 90, 180 or 270 degrees, tweened
    // over one second in local space.
    float rotationX = Random.Range(0, 4) * 90;
    float rotationY = Random.Range(0, 4) * 90;
    float rotationZ = Random.Range(0, 4) * 90;
    GameObject model = ModelTransform.gameObject;
    Hashtable t = new Hashtable();
    t.Add("rotation", new Vector3(rotationX, rotationY, rotationZ));
    t.Add("time", 1f);
    t.Add("islocal", true);
    t.Add("easeType", iTween.EaseType.easeInOutSine);
    iTween.RotateTo(model, t);
  }

  private CollectibleHandler findCollectible()
  {
    // Looks within 5 units of the drone first, then within 12 units of the player.
    CollectibleHandler collectible = CollectibleHandler.GetCollectibleCloseToLocation(this.transform.position, 5);
    if (collectible == null) {
      collectible = CollectibleHandler.GetCollectibleCloseToLocation(LevelController.Instance.player.transform.position, 12);
    }
    return collectible;
  }

  /// <summary>
  /// Shots are spread evenly by delta degrees around the direction to the target. Each one starts a
  /// little in front of the drone and flies toward a rotated copy of the target point.
  /// </summary>
  private void generateElectricDischarge(GameObject target, int count)
  {
    float delta = 15f;
    float verticalOffset = 0.7f;

    for (int i = 0; i < count; i++) {
      GameObject obj = ListConfig<PoolSpecs, PoolIds>.getFromPool(PoolIds.POOLED_ELECTRIC_BULLET);
      obj.GetComponent<BulletHandler>().init(8, 0, damage, DamageType.TYPE_DEFAULT, null, 0, WeaponIds.NOT_SET, false);

      // With count 3 and delta 15 this gives -15, 0 and 15 degrees.
      float offsetAngle = i * delta - (count - 1) * delta * 0.5f;
      Vector3 targetOffset = Quaternion.Euler(0, offsetAngle, 0) * (target.transform.position - this.transform.position);

      // The aim point is the target's distance away along the rotated direction, lifted by 0.5.
      Vector3 targetPos = this.transform.position + targetOffset + Vector3.up * 0.5f;

      // Start point is 0.7 units from the drone along the shot direction, pinned to height 0.5.
      Vector3 dischargePos = this.transform.position + targetOffset.normalized * verticalOffset;
      dischargePos.y = 0.5f;
      obj.transform.position = dischargePos;
      MovementHandler movementHandler = obj.GetComponent<MovementHandler>();
      if (movementHandler) {
        movementHandler.setTarget(targetPos);
      }
    }
  }
}
