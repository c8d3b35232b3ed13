/*
 * Gives target search, the reaction to attackers and kill empty bodies, so the base behaviour for
 * each of these never runs.
 */
using UnityEngine;

public class ScientistAI : AIHandler {
	
	protected override void Start() {
		base.Start ();
	}
	
	protected override void findTarget() {
	}
	
	protected override void attackedBy(GameObject attacker) {

	}

	protected override void kill ()
	{
		
	}
}
