/*
 * Divides the player's current health by maxHealth and compares the fraction with
 * TargetPercentage; e.g. 30 of 120 gives 0.25, tested against 0.5. The health handler is cached in
 * Init.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewCondition", menuName = "Config/ActionCondition/PlayerHealthPercentageCondition")]
public class PlayerHealthPercentageCondition : ActionCondition
{
  public EComparisonOperator ComparisonOperator;
  public float TargetPercentage = 0.5f;

  private HealthHandler healthHandler;

  public override void Init(GameObject self)
  {
    healthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
  }

  public override bool IsConditionMet(GameObject self)
  {
    float maxHealth = healthHandler.maxHealth;
    float currentHealth = healthHandler.getHealth();
    float currentPercentage = currentHealth / maxHealth;

    return Comparison.Compare(currentPercentage, TargetPercentage, ComparisonOperator);
  }
}
