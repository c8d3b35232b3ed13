/*
 * Per-object priorities for target choice; a missing component counts as zero priority.
 */
using UnityEngine;

public class AttackTarget : MonoBehaviour {
	[Tooltip("Priority value used when finding a target. Distance directly reduces priority.")]
	public int defaultPriority;
	[Tooltip("Priority values used when deciding if target should be changed when attacked.")]
	public int attackerPriority;
}
