/*
 * On death, unless the session is on the base planet, takes a pilot from the pool, places it at
 * the mech's position and raises the enemy spawn count.
 */
using UnityEngine;

public class PilotedMechAI : AIHandler {

	protected override void kill(){
		base.kill ();
		if (GameData.Instance.getSessionPlanet () != PlanetIds.PLANET_BASE) {
			GameObject pilot = ListConfig<PoolSpecs, PoolIds>.getFromPool (PoolIds.POOLED_MECH_PILOT);
			pilot.transform.position = base.transform.position;
			GameData.Instance.IncreaseEnemySpawnCount ();
		}
	}
	
}
