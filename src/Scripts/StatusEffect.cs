/*
 * Tracks one timed damage-over-time effect whose resistance shortens its duration and scales its
 * dps.
 */
using System;
using UnityEngine;

[Serializable]
public class StatusEffect
{
	public StatusEffectIds id;
	public GameObject effectPrefab;
	public DamageType damageType;

	[Range(0, 1), Tooltip("Reduces dps and duration")]
	public float resistance;

	public Vector3 offset;
	public Vector3 scale = new Vector3(1f, 1f, 1f);

	private float _timestamp;
	private float _dps;

	[HideInInspector]
	public GameObject effect;
	[HideInInspector]
	public bool shouldFinish;
	[HideInInspector]
	public float slowdownFactor;


	public bool isActive()
	{
		return Time.time < _timestamp;
	}

	public void start(float duration, float dps)
	{
		// A lower dps replaces the stored one only after the effect has expired.
		if (dps > _dps || !isActive())
		{
			_dps = dps;
		}
		// Expiry only moves later; with resistance 0.25 and duration 4 it becomes Time.time + 3.
		if (_timestamp < Time.time + duration * (1 - resistance))
		{
			_timestamp = Time.time + duration * (1 - resistance);
		}
		shouldFinish = true;
	}

	public void end()
	{
		_timestamp = 0;
		_dps = -1;
	}

	public float getTotalDps()
	{
		return _dps * (1 - resistance);
	}
}
