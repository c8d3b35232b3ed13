/*
 * Applies the configured status, duration and dps to the hit target's StatusEffectHandler,
 * crediting the bullet's owner; targets without a StatusEffectHandler are ignored.
 */
using UnityEngine;

public class TargetStatusEffect : BulletHitReaction {
	public StatusEffectIds status;
	public float duration;
	public float dps;
	
	private BulletHandler bulletHandler;
	
	public void Awake() {
		bulletHandler = GetComponent<BulletHandler>();
	}
	
	public override void react(GameObject target) {
		if(target && target.GetComponent<StatusEffectHandler>()) {
			target.GetComponent<StatusEffectHandler>().applyStatusEffect(status, duration, dps, bulletHandler.getOwner());
		}
	}
}
