/*
 * While active, clears the attack target of every hostile within 15 units once per second, so
 * those enemies must pick targets again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RobotDecoy : MonoBehaviour {

	void OnEnable()
	{
		// Each enable starts a new loop. Unity stops it when the GameObject is deactivated.
		StartCoroutine (resetAttackers());
	}

	System.Collections.IEnumerator resetAttackers(){
		while(true){
			float attractDistance = 15.0f;
			List<ObjectInfo> closeObjects = LevelInfo.Instance.getObjectsInArea (transform.position, attractDistance);
			for (int i = 0; i < closeObjects.Count; i++) {
				if (closeObjects [i].attackHandler) {
					if (closeObjects [i].healthHandler) {
						if (closeObjects [i].healthHandler.type == HealthType.TYPE_HOSTILE) {
							closeObjects [i].attackHandler.setTarget (null);
						}
					}
				}
			}
			yield return CoroutineUtils.General.WaitFor1000Ms;
		}
	}

}
