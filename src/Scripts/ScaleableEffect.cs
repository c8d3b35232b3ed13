/*
 * Scales this object by a stored factor relative to its scale at Awake; the factor is reapplied on
 * enable and the original scale is restored on disable, e.g. initial (1,1,1) with setScale(2)
 * gives (2,2,2).
 */
using UnityEngine;

public class ScaleableEffect : MonoBehaviour
{
	private Vector3 _initialScale;
	private float _scale = 1;

	void Awake()
	{
		_initialScale = transform.localScale;
	}

	private void OnEnable()
	{
		setScale(_scale);
	}

	private void OnDisable()
	{
		transform.localScale = _initialScale;
	}


	public void setScale(float scale)
	{
		_scale = scale;
		transform.localScale = _initialScale * _scale;
	}
}
