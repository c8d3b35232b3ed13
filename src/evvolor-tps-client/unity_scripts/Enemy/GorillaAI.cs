/*
 * Lowers the gorilla's move speed and run animation speed while no level has been completed yet
 * (highest completed level is -1).
 */
using UnityEngine;

public class GorillaAI : AIHandler {

	protected override void Start() {
		base.Start();
		if (GameData.Instance.getHighestCompletedLevel() == -1) {
			_movementHandler.speed = 3;
			runAnimationSpeed = 1;
		}
	}
}
