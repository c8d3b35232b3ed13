/*
 * Same as the player check but for the caller's own health handler, cached in Init; e.g. 80 of 100
 * gives 0.8 against TargetPercentage 0.5.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/SelfHealthPercentageCondition")]
public class SelfHealthPercentageCondition : ActionCondition
{
  public EComparisonOperator ComparisonOperator;
  public float TargetPercentage = 0.5f;

  private HealthHandler healthHandler;

  public override void Init(GameObject self)
  {
    healthHandler = self.GetComponent<HealthHandler>();
  }

  public override bool IsConditionMet(GameObject self)
  {
    float maxHealth = healthHandler.maxHealth;
    float currentHealth = healthHandler.getHealth();
    float currentPercentage = currentHealth / maxHealth;

    return Comparison.Compare(currentPercentage, TargetPercentage, ComparisonOperator);
  }
}
