/*
 * On a hit, deals the bullet's damage times damagePercentage to up to maxTargets randomly chosen
 * non-friendly objects within radius of the target, using the bullet's damage type and owner.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageSplit : BulletHitReaction
{
	public float radius;
	public float maxTargets;
	[Tooltip("Percentage of the original damage left")]
	public float damagePercentage;

	public override void react(GameObject target)
	{
		BulletHandler bulletHandler = this.gameObject.GetComponent<BulletHandler>();
		float damage = bulletHandler.damage * damagePercentage;
		DamageType dmgType = bulletHandler.getDmgType();
		GameObject owner = bulletHandler.getOwner();
		
		List<ObjectInfo> objects = LevelInfo.Instance.getObjectsInArea(target.transform.position, radius);
		for (int i = 0; i < maxTargets && objects.Count > 0; i++)
		{
			int randomNum = Random.Range(0, objects.Count);
			if (objects[randomNum].healthHandler.type == HealthType.TYPE_FRIENDLY) {
				// A friendly pick undoes the increment so it uses no slot; every pick is removed,
				// so the loop ends once the list empties.
				i--;
			} else {
				objects[randomNum].healthHandler.getHit(Vector3.zero, damage, dmgType, owner, false, "", WeaponIds.NOT_SET);
			}
			
			objects.RemoveAt(randomNum);
		}
	}	
}
