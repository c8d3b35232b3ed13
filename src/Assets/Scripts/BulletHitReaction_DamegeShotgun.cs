/*
 * Splits the bullet's damage evenly among the non-friendly objects within radius of the target,
 * hitting at most maxTargets of them in list order.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamegeShotgun : BulletHitReaction
{
	public float radius;
	public float maxTargets;

	public override void react(GameObject target)
	{
		BulletHandler bulletHandler = this.gameObject.GetComponent<BulletHandler>();
		float damage = 0;
		DamageType dmgType = bulletHandler.getDmgType();
		GameObject owner = bulletHandler.getOwner();
		
		List<ObjectInfo> objects = LevelInfo.Instance.getObjectsInArea(target.transform.position, radius);
		List<ObjectInfo> hits = new List<ObjectInfo>();
		foreach(ObjectInfo h in objects)
		{
			if(h.healthHandler.type == HealthType.TYPE_FRIENDLY)
			{
				hits.Add (h);
			}
		}
		
		// Friendlies are gathered first and removed in this second pass, because removing them
		// while the foreach runs would throw.
		for(var i = 0; i < hits.Count && hits.Count > 0; i++)
		{
			objects.Remove(hits[i]);
		}
		
		// Example: damage 90 with 5 candidates and maxTargets 3 gives 30 each to the first three;
		// with 2 candidates each gets 45.
		if(objects.Count <= maxTargets)
		{
			damage = bulletHandler.damage / objects.Count;
		} else {
			damage = bulletHandler.damage / maxTargets;
		}
		
		for (int i = 0; i < objects.Count && i < maxTargets; i++)
		{
			objects[i].healthHandler.getHit(Vector3.forward * 10, damage, dmgType, owner, false, "", WeaponIds.NOT_SET);
		}
	}
}
