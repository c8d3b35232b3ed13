/*
 * A spider that zeroes its own health when it reaches its movement target. On death it deals
 * poison damage to every friendly or neutral object within 3 units, then spawns a damage-over-time
 * area and an explosion effect, and finally runs the base death logic.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ExploderSpiderAI : SpiderAI {

	public GameObject DoTAreaPrefab;
	public GameObject ExplosionPrefab;
	public int explosionDmg;
	private bool exploded;

	protected override void Start() {
		base.Start();
	}

	protected override void Update() {
		base.Update();
		// This is checked every frame, so health is set to zero on each frame the target stays
		// reached.
		if(_movementHandler.hasReachedTarget()){
			_healthHandler.setHealth(0);
		}
	}

	protected override void kill(){
		// The flag makes the damage and spawns happen only once, even if kill() is called again;
		// base.kill() still runs on every call.
		if (!exploded) {
			exploded = true;
			List<ObjectInfo> nearbyObjects = LevelInfo.Instance.getObjectsInArea(this.transform.position, 3.0f);
			foreach (ObjectInfo obj in nearbyObjects) {
				if (obj.healthHandler) {
					if (obj.healthHandler.type == HealthType.TYPE_FRIENDLY || obj.healthHandler.type == HealthType.TYPE_NEUTRAL) {
						obj.healthHandler.getHit (Vector3.zero, explosionDmg, DamageType.TYPE_POISON, base.gameObject, false, string.Empty, WeaponIds.NOT_SET);
					}
				}
			}
			Instantiate (DoTAreaPrefab, transform.position, Quaternion.identity);
			Instantiate (ExplosionPrefab, transform.position, Quaternion.LookRotation (Vector3.up));
		}
		base.kill ();
	}
	
}
