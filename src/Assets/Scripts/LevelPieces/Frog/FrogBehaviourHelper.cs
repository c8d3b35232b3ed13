/*
 * Static helpers for a frog enemy: a coroutine that turns one object about the world up axis until
 * it faces another, and two damage functions. The damage functions ask LevelInfo for objects in a
 * sphere ahead of the parent or in a flame particle system's cone, and hit only those whose health
 * handler is friendly-typed. The helpers share no state, and the caller sets the timing, such as
 * the tick interval passed to breath damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

public static class FrogBehaviourHelper
{
	public static IEnumerator RotateTowardTargetRoutine(GameObject toRotate, GameObject rotateToward, float speed = 150, float acceptLevel = 0.92f)
	{
		while (true)
		{
			Vector3 dir = (rotateToward.transform.position - toRotate.transform.position).normalized;
			// Both vectors are unit length, so the dot product is the cosine of the angle between
			// them; the default 0.92 stops turning within about 23 degrees.
			if (Vector3.Dot(toRotate.transform.forward, dir) > acceptLevel)
			{
				break;
			}

			// The sign of the cross product's y component shows which side the target is on, and
			// so picks the turn direction.
			float sign = -Mathf.Sign(Vector3.Cross(dir, toRotate.transform.forward).y);

			toRotate.transform.Rotate(Vector3.up, speed * Time.deltaTime * sign);

			yield return CoroutineUtils.General.WaitForEndOfFrame;
		}
	}

	public static void applyDamage(GameObject parent, float dmg)
	{
		const float radius = 6f;
		Transform myTransform = parent.transform;
		float scaledDamage = dmg;
		// The sphere is centred 3 units ahead of the parent.
		List<ObjectInfo> objsInArea = LevelInfo.Instance.getObjectsInArea(myTransform.position + myTransform.forward*3f, radius);
		for (int i = 0; i < objsInArea.Count; i++)
		{
			if (objsInArea[i].healthHandler && objsInArea[i].healthHandler.type == HealthType.TYPE_FRIENDLY)
			{
				Vector3 explosionForce = (objsInArea[i].obj.transform.position - myTransform.position).normalized;
				objsInArea[i].healthHandler.getHit(explosionForce * 1000f, scaledDamage, DamageType.TYPE_DEFAULT, parent);
			}
		}
	}
	
	public static void applyBreathDamage(GameObject parent, float interval, ParticleSystem flameParticles,
		float coneAngle, float coneLength, float damagePerSecond)
	{
		if (flameParticles != null)
		{
			List<ObjectInfo> objectsInCone =
				LevelInfo.Instance.GetObjectsInConeWithHealthHandler(flameParticles.transform, coneAngle, coneLength);
			for (int i = 0; i < objectsInCone.Count; i++)
			{
				if (objectsInCone[i].healthHandler.type == HealthType.TYPE_FRIENDLY)
				{
					// Converts a rate into per-tick damage; for example, 10 per second at a 0.2 s
					// interval deals 2.
					objectsInCone[i].healthHandler.getHit(Vector3.zero, damagePerSecond * interval,
						DamageType.TYPE_DEFAULT, parent);
				}
			}
		}
	}
}
