/*
 * Met once CooldownSeconds have passed since the last ActionUsed. Init backdates the last use, so
 * with 10 s the condition holds whenever Time.time > 0.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/CooldownCondition")]
public class CooldownCondition : ActionCondition
{
  public float CooldownSeconds = 10;

  private float lastUsageTimestamp;

  public override void Init(GameObject self)
  {
    lastUsageTimestamp = -1 * CooldownSeconds;
  }

  public override bool IsConditionMet(GameObject self)
  {
    return Time.time > lastUsageTimestamp + CooldownSeconds;
  }

  public override void ActionUsed()
  {
    lastUsageTimestamp = Time.time;
  }
}
