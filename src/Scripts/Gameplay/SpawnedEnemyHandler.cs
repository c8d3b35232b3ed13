/*
 * Watches a spawned enemy and deactivates it once it strays too far from the player. On
 * deactivation it raises destroyEvent unless the enemy died, then removes itself.
 */
using System;
using UnityEngine;

public class SpawnedEnemyHandler : MonoBehaviour {

	public Action destroyEvent;
	public float maxDistanceToPlayer = 35.0f; 

	private GameObject _player;
	private float _checkTime;
	private HealthHandler healthHandler;
	

	private void Start () {
		_player = LevelController.Instance.player;
		healthHandler = base.GetComponent<HealthHandler>();
	}

	private void OnDisable () {
		if (destroyEvent != null)
		{
			if (healthHandler)
			{
				healthHandler.removeOnDeathCallbacks();
				if (!healthHandler.isDead())
				{
					destroyEvent();
				}
			}
			else
			{
				destroyEvent();
			}
		}
		// Because the component removes itself, an object that is enabled again keeps no distance
		// check unless the check is added anew.
		Destroy (this);
	}

	private void OnEnable()
	{
		_checkTime = Time.time;
	}

	private void Update () {
		if (Time.time >= _checkTime)
		{
			_checkTime = Time.time + 1.0f;

			float dist = Vector3.SqrMagnitude(transform.position - _player.transform.position);
			if (dist > maxDistanceToPlayer*maxDistanceToPlayer)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
