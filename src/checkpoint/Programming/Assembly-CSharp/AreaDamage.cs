/*
 * Once started, a coroutine damages every friendly-type health handler within five units of this
 * object every half second, pushing each hit outward from this object. It stops after the first
 * tick that ends more than Duration seconds after the start.
 */
using UnityEngine;
using System.Collections;

public class AreaDamage : MonoBehaviour
{
	public Vector3 Center;
	public float Radius = 10.0f;

	public float Duration = 3.0f;
	public float Damage = 10.0f;

	// Use this for initialization
	void Start()
	{
		StartCoroutine(ApplyDamageRoutine());
	}

	private IEnumerator ApplyDamageRoutine()
	{
		float interval = 0.5f;
		float start = Time.time;

		WaitForSeconds WFS = new WaitForSeconds(interval);
		while (true)
		{
			float dmgRadius = 5.0f;
			var objs = LevelInfo.Instance.getObjectsInArea(transform.position, dmgRadius);

			foreach (ObjectInfo info in objs)
			{
				if (info.healthHandler && info.healthHandler.type == HealthType.TYPE_FRIENDLY)
				{
					Vector3 normal = (info.obj.transform.position - transform.position).normalized;
					// Damage acts as a per-second rate, so 10 × 0.5 gives 5 per tick.
					info.healthHandler.getHit(normal * 1000.0f, Damage * interval, DamageType.TYPE_DEFAULT, gameObject, false, string.Empty, WeaponIds.NOT_SET);
				}
			}

			yield return WFS;

			if (Time.time - start > Duration)
				break;
		}
	}
}
