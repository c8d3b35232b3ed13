/*
 * Bundles a GameObject with references to its handler components and its collider radius in one
 * value-type record.
 */
using UnityEngine;

public struct ObjectInfo
{
	public GameObject obj;
	public HealthHandler healthHandler;
	public StatusEffectHandler statusEffectHandler;
	public Objective objectiveHandler;
	public AttackTarget attackTarget;
	public AttackHandler attackHandler;
	public AIHandler aiHandler;
	public AIController aiController;
	public float colliderRadius;
}
