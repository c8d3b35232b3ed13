/*
 * Compares the current distance between self and the player, cached in Init, with TargetDistance
 * using the configured operator; e.g. a distance of 7 is tested against 10.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/DistanceToPlayerCondition")]
public class DistanceToPlayerCondition : ActionCondition
{
  public EComparisonOperator ComparisonOperator;
  public float TargetDistance = 10;

  private GameObject player;

  public override void Init(GameObject self)
  {
    player = LevelController.Instance.player;
  }

  public override bool IsConditionMet(GameObject self)
  {
    var playerPos = player.transform.position;
    var selfPos = self.transform.position;
    var currentDistance = Vector3.Distance(playerPos, selfPos);

    return Comparison.Compare(currentDistance, TargetDistance, ComparisonOperator);
  }
}
