/*
 * Steers a projectile on the horizontal plane toward the nearest living hostile, damages the
 * hostiles it touches, then picks a new target. OnEnable starts a one-second target search, every
 * trigger entry searches again, and FixedUpdate moves it each physics step. Turn rate grows while
 * it chases a living target and drops while it stays inside a collider, so it passes through and
 * swings back. With no target it steers toward a point 2 units along world +z from the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HomingNeedleAI : MonoBehaviour {
	
	public float AngularSpeed = 15;

	public float Speed = 5;
	public GameObject HitFxPrefab;
	public Skill DamageUpgrade;
	Vector3 direction = Vector3.forward;
	Transform target;
	HealthHandler targetHealthHandler;
	float angularSpeedIncrease = 160.0f;
	float currentAngularSpeed;
	ParticleSystem _hitFx;
	float damage;

	void Awake()
	{
		currentAngularSpeed = AngularSpeed;
		if (HitFxPrefab) {
			_hitFx = Instantiate (HitFxPrefab.gameObject).GetComponent<ParticleSystem>();
			_hitFx.gameObject.SetActive(false);
		}

		// Damage is fixed when the object is created, from the saved damage upgrade level.
		damage = DamageUpgrade.GetSkillValue (GameData.Instance.getSkills().DamageIncreaseUpgrade);
	}

	void OnTriggerEnter(Collider other) {

		HealthHandler h = other.GetComponent<HealthHandler> ();
		if (h && h.type == HealthType.TYPE_HOSTILE) {
			h.getHit (Vector3.zero, damage, DamageType.TYPE_DEFAULT, null, true, string.Empty, WeaponIds.NOT_SET);
			if (h.isDead()) {
				target = null;
			}
			_hitFx.transform.position = transform.position;
			_hitFx.time = 0;
			_hitFx.gameObject.SetActive(true);
		}
		// Every contact, hostile or not, rerolls the turn rate to 40-120% of AngularSpeed and
		// retargets. For example, 15 becomes 6 to 18 degrees per second.
		currentAngularSpeed = AngularSpeed * Random.Range(0.4f,1.2f);
		findTarget ();
	}

	void OnTriggerStay(Collider other) {
		// While overlapping, the turn rate falls by 640 degrees per second and is clamped at zero.
		currentAngularSpeed -= (angularSpeedIncrease * 4) * Time.deltaTime;
		if (currentAngularSpeed < 0) {
			currentAngularSpeed = 0;
		}
				
	}

	void findTarget() {
		// Searches 5 units around the needle first, then 12 units around the player. If both
		// searches fail, the current target is left unchanged.
		GameObject potTarget = getPotentialTarget (transform.position, 5.0f);
		if (!potTarget && LevelController.Instance.player) {
			potTarget = getPotentialTarget (LevelController.Instance.player.transform.position, 12.0f);
		}
		if (potTarget) {
			target = potTarget.transform;
			targetHealthHandler = target.GetComponent<HealthHandler> ();
		}
	}

	System.Collections.IEnumerator searchForTarget() {
		while (true) {
			if (target==null) {
				findTarget ();
			}
			yield return CoroutineUtils.General.WaitFor1000Ms;
		}
	}

	GameObject getPotentialTarget(Vector3 position, float maxDistance) {
		List<ObjectInfo> nearbyObjects = LevelInfo.Instance.getObjectsInArea (position, maxDistance);
		GameObject potTarget = null;
		float dist = float.MaxValue;
		for (int i = 0; i < nearbyObjects.Count; i++) {
			if (nearbyObjects [i].healthHandler != null) {
				// Only active, living hostiles count, and the one nearest to the search centre
				// wins.
				if (nearbyObjects [i].healthHandler.type == HealthType.TYPE_HOSTILE && nearbyObjects [i].obj.activeSelf && !nearbyObjects[i].healthHandler.isDead()) {
					float candidateDist = Vector3.Distance (nearbyObjects [i].obj.transform.position, position);
					if (candidateDist < dist) {
						dist = candidateDist;
						potTarget = nearbyObjects [i].obj;
					}

					
				}
			}
		}
		return potTarget;
	}

	protected void FixedUpdate() {
		Move ();
	}

	void OnEnable()
	{
		target = null;
		StartCoroutine (searchForTarget ());
	}
	void Move() {
		Vector3 targetPos;
		// Chasing a living target raises the turn rate by 160 degrees per second, so its curve
		// tightens until it hits.
		if (target && !targetHealthHandler.isDead()) {
			targetPos = target.position;
			currentAngularSpeed += (angularSpeedIncrease * Time.deltaTime);
		} else {
			Vector3 playerPos = LevelController.Instance.player.transform.position;
			Vector3 targetOffset = Vector3.forward * 2f;
			targetPos = playerPos + targetOffset;
		}

		Vector3 oldDirection = direction;
		Vector3 newDirection = (targetPos - transform.position).normalized;
		// Flattening y keeps steering horizontal. The next line turns degrees per second into a
		// radian limit for this step: 15 deg/s at 0.02 s gives about 0.0052 rad.
		newDirection.y = 0;
		float maxRadiansDelta = currentAngularSpeed * Mathf.Deg2Rad * Time.deltaTime;
		Vector3 newResultingDirection = Vector3.RotateTowards (oldDirection, newDirection, maxRadiansDelta, 0.0f);
		direction = newResultingDirection.normalized;
		Vector3 targetNewPosition = transform.position + direction * Time.deltaTime * Speed;
		// Height is pinned at 0.5 every step, whatever the target's height.
		targetNewPosition.y = 0.5f;
		transform.LookAt (targetNewPosition);
		transform.position = targetNewPosition;

	}
	
}
