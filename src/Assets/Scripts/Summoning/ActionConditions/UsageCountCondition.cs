/*
 * Met until ActionUsed has been reported numberOfUses times. Init sets the count back to zero, so
 * with 1 the action runs once per Init.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/UsageCountCondition")]
public class UsageCountCondition : ActionCondition
{
  public int numberOfUses = 1;

  private int currentNumberOfUses;

  public override void Init(GameObject self)
  {
    currentNumberOfUses = 0;
  }

  public override bool IsConditionMet(GameObject self)
  {
    return currentNumberOfUses < numberOfUses;
  }

  public override void ActionUsed()
  {
    currentNumberOfUses++;
  }
}
