/*
 * Uses the base AI unchanged, except that it drops its attack target whenever that target is out
 * of attack range, checked after each base update.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlantAI : AIHandler {

	protected override void Start() {
		base.Start();
	}
	
	protected override void Update() {
		base.Update();
		if(_attackHandler.getTarget() != null && !_attackHandler.isInAttackRange()){
			_attackHandler.setTarget(null);
		}
	}

	protected override void findTarget(){
		base.findTarget ();
	}

}
