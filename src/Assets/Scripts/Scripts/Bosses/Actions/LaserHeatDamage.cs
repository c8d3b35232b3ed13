/*
 * Drains a difficulty-scaled DamagePerSecond from any collider tagged Player for as long as it
 * stays inside this trigger.
 */
using UnityEngine;

public class LaserHeatDamage : MonoBehaviour
{
  public float DamagePerSecond;

  float scaledDamagePerSecond;

  protected virtual void Start()
  {
    scaledDamagePerSecond = DamagePerSecond * GameData.Instance.getDamageDifficultyMultiplier();
  }

  protected virtual void OnTriggerStay(Collider other)
  {
    if (other.tag == "Player")
    {
      // Inside physics callbacks deltaTime is the fixed step, so the hits sum to the per-second
      // rate.
      other.GetComponent<HealthHandler>().getHit(Vector3.zero, scaledDamagePerSecond * Time.deltaTime, DamageType.TYPE_DEFAULT, gameObject);
    }
  }
}
