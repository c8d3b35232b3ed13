/*
 * Abstract component base; subclasses implement react to act on a target.
 */
using UnityEngine;

public abstract class BulletHitReaction : MonoBehaviour {
	
	public abstract void react(GameObject target);
}
