/*
 * Positions a follow camera above and behind a look-at point, which is the player or a fixed
 * offset from it. Start places the camera in a close intro framing. A coroutine then eases it out
 * to the gameplay height and, after that, lets it lead ahead of the player's facing direction.
 * Each frame, Update adds screen shake, which can fade with distance from a source, and the
 * descent used after the player dies. It also pushes the lead offset away from a polyline of limit
 * points. The camera ends by aiming at the offset look-at point and moving forward by the zoom
 * amount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class CameraFollow : MonoBehaviour {

	public float xOffset;
	public float yOffset;
	public float yEndOffset;
	public float zOffset;
	public float forwardOffset;
	public float endRotPerSecond;
	public float endDescendPerSecond;

	public Transform player;
	public GameObject playerObject;

	private bool isIntroFinished = false;

	private float _rotation;

	/// <summary>
	/// The distance kept from a limit segment when the lead offset is pushed back from it.
	/// </summary>
	private float cameraLimitOffset = 5f;

	public float shaking = 0.0f;
	/// <summary>
	/// When set, the shake strength is scaled by the player's distance from this point; when null,
	/// it applies at full strength.
	/// </summary>
	private Vector3? _shakeOrigin = null;
	private Coroutine _shakeRoutine;

	private const float INTRO_OFFSET_Y = 10f;
	private const float GAME_OFFSET_Y = 17.5f;

	private const float INTRO_OFFSET_X = -4.0f;
	private const float GAME_OFFSET_X = -12.0f;

	private HealthHandler _playerHealth;

	private List<Vector2> _limits;
	private Vector2 _playerLastPos;

	private bool _lookAtPlayer;
	private Vector3 _lookAtPosition;

	void Start () {
		GetComponent<Camera>().orthographicSize = INTRO_OFFSET_Y;
		GetComponent<Camera>().fieldOfView = 32.5f;
		xOffset = INTRO_OFFSET_X;
		yOffset = INTRO_OFFSET_Y;

		_playerHealth = player.gameObject.GetComponent<HealthHandler>();

		_rotation = 0f;
		setLookAtPlayer();

		StartCoroutine(SetCameraGameOffset());
	}

	/// <summary>
	/// Calling this again stops the pending stop coroutine, so the newest duration wins.
	/// </summary>
	public void shake(float time, float amount, Vector3? shakeOrigin)
    {
        _shakeOrigin = shakeOrigin;
        shaking = amount;

        if (_shakeRoutine != null)
        {
            StopCoroutine(_shakeRoutine);
        }

        _shakeRoutine = StartCoroutine(stopShaking(time));
    }

    public void shake(float time, float amount)
    {
        shake(time, amount, null);
    }

	public void stopShake(float delay) {
		_shakeRoutine = StartCoroutine(stopShaking(delay));
	}

	private IEnumerator stopShaking(float delay) {
		// Uses real time, so the shake ends on schedule even while Time.timeScale is slowed or
		// zero.
		yield return new WaitForSecondsRealtime(delay);
		shaking = 0f;
	}

	public IEnumerator SetCameraGameOffset()
	{
		yield return CoroutineUtils.Realtime.WaitFor500Ms;
		float stepX = 0;
		float stepY = 0;

		Vector3 targetOffset = (player.forward * forwardOffset);
		_wantedOffset = targetOffset;

		// Each lerp uses the step from before it is raised by 0.8 per second, so reaching t = 1
		// takes about 1.25 s. Mathf.Lerp clamps t, so yOffset lands exactly on 17.5 and ends the
		// loop.
		while (yOffset < GAME_OFFSET_Y)
        {
			yield return null;

			xOffset = Mathf.Lerp(INTRO_OFFSET_X, GAME_OFFSET_X, stepX);
			yOffset = Mathf.Lerp(INTRO_OFFSET_Y, GAME_OFFSET_Y, stepY);

			stepX += 0.8f * Time.deltaTime;
			stepY += 0.8f * Time.deltaTime;
		}

		yield return CoroutineUtils.Realtime.WaitFor500Ms;
		// Only after this does Update start recomputing the lead offset from the player's current
		// facing each frame.
		isIntroFinished = true;
	}

	private Vector3 _wantedOffset = new Vector3(0, 0, 0);
	private Vector3 _limitedOffset = Vector3.zero;
    private float _cameraZoom;

    void Update()
	{
		Vector3 lookAtPosition =  _lookAtPlayer ? player.position : player.position + _lookAtPosition;

		if (_playerHealth.isDead())
		{
			forwardOffset = 0.0f;
			// After death the camera sinks at twice endDescendPerSecond until it reaches
			// yEndOffset, and forwardOffset is zeroed so the lead eases back to the player.
			if (yOffset > yEndOffset)
			{
				yOffset -= (Time.deltaTime * endDescendPerSecond) * 2;
			}
			_rotation += (Time.deltaTime * endRotPerSecond) * 2;
		}

		float cameraShake = shaking;
		if (_shakeOrigin != null)
        {
            float distance = (player.transform.position - _shakeOrigin.Value).sqrMagnitude;
            // The squared distance is divided by 625 (25 squared), so the shake fades to zero at
            // 25 units. For example, at 15 units the factor is 1 - 225/625 = 0.64.
            cameraShake *= Mathf.Max(1.0f - distance / 625.0f, 0);
        }

		// Shake is dropped while the game is paused or nearly paused.
		if (Time.timeScale <= 0.1f)
		{
			cameraShake = 0.0f;
		}
		
		float x = lookAtPosition.x + xOffset + UnityEngine.Random.Range(-cameraShake, cameraShake);
		float z = lookAtPosition.z + zOffset + UnityEngine.Random.Range(-cameraShake, cameraShake);

		if (isIntroFinished)
		{
			Vector3 targetOffset = (player.forward * forwardOffset);
			_wantedOffset = targetOffset;
		}

        Vector2 lookAtPosition2D = new Vector2(lookAtPosition.x + _wantedOffset.x, lookAtPosition.z + _wantedOffset.z);

        Vector2 point = Vector2.zero;
        int hitSegment = -1;
        float distanceToHit = float.MaxValue;

        Vector2 a = new Vector2(lookAtPosition.x, lookAtPosition.z);
        // Each segment runs from _limits[l-1] to _limits[l]. It is skipped when its end point is
        // more than 10 units from the wanted look point. With null or fewer than two points, the
        // loop does nothing.
        for (int l = 1; _limits != null && l < _limits.Count; l++)
        {
            if (Vector2.Distance(lookAtPosition2D, _limits[l]) > INTRO_OFFSET_Y)
            {
                continue;
            }

            Vector3 po = new Vector3(lookAtPosition2D.x, 0, lookAtPosition2D.y);
            Vector3 p1 = new Vector3(_limits[l].x, 0, _limits[l].y);
            Vector3 p2 = new Vector3(_limits[l-1].x, 0, _limits[l-1].y);
            Vector3 v = ClosestPointOnLine(p1, p2, po);
            Vector2 pv = new Vector2(v.x, v.z);
            float dv = Vector2.Distance(pv, lookAtPosition2D);

            if (distanceToHit > dv)
            {
                point = pv;
                distanceToHit = dv;
                hitSegment = l;
            }
        }

        if (hitSegment != -1)
        {
            // A negative dot product means the closest limit point lies between the unshifted look
            // position and the wanted point. In that case dir points back through the limit to
            // cameraLimitOffset on the near side. Otherwise dir pushes the wanted point out to
            // cameraLimitOffset from the limit.
            float hitVal = Vector2.Dot(point - a, point - lookAtPosition2D);
            Vector2 dir;
            if (hitVal < 0)
            {
                dir = (lookAtPosition2D - point).normalized * (cameraLimitOffset + distanceToHit) * -1;
            }
            else
            {
                dir = (lookAtPosition2D - point).normalized * (cameraLimitOffset - distanceToHit);
            }
            Vector3 newPosTest = new Vector3(lookAtPosition2D.x + dir.x, _wantedOffset.y, lookAtPosition2D.y + dir.y);
            // The pushed offset is applied only when the tested position stays within
            // cameraLimitOffset of the look position and the limit is closer than that distance;
            // otherwise _limitedOffset is left unchanged this frame.
            if (Vector3.Distance(newPosTest, lookAtPosition) < cameraLimitOffset && cameraLimitOffset > distanceToHit)
            {
                Vector3 newWantedOffset = new Vector3(dir.x, _wantedOffset.y, dir.y);
                // The step is proportional to the remaining distance, which gives an ease-out. At
                // a distance of 4 and a smoothDeltaTime of 0.016, it moves 0.128.
                _limitedOffset = Vector3.MoveTowards(_limitedOffset, newWantedOffset, 2.0f * Time.smoothDeltaTime * Vector3.Distance(_limitedOffset, newWantedOffset));
            }
        }
        else
        {
            _limitedOffset = Vector3.MoveTowards(_limitedOffset, _wantedOffset, 2.0f * Time.smoothDeltaTime * Vector3.Distance(_limitedOffset, _wantedOffset));
        }

        _playerLastPos = Utils.v3To2(lookAtPosition);

        // The shake jitter is added to the position but not to lookTarget, so the view wobbles in
        // angle as well as in place.
        transform.position = new Vector3(x + _limitedOffset.x, lookAtPosition.y + yOffset, z + _limitedOffset.z);
		Vector3 lookTarget = new Vector3(lookAtPosition.x + _limitedOffset.x, lookAtPosition.y, lookAtPosition.z + _limitedOffset.z);
		transform.LookAt(lookTarget);
        // A positive zoom moves the camera along its view direction towards the target after
        // aiming; a negative zoom pulls it back.
        transform.position += transform.forward * _cameraZoom;
    }

    /// <summary>
    /// Projects the point onto the segment and clamps the result to the end points. With start
    /// (0,0,0), end (10,0,0) and point (4,0,3), it returns (4,0,0). For a zero-length segment, the
    /// normalized direction is zero, so it returns vStart.
    /// </summary>
    public static Vector3 ClosestPointOnLine(Vector3 vStart, Vector3 vEnd, Vector3 vPoint)
    {
        Vector3 vVector1 = vPoint - vStart;
        Vector3 vVector2 = (vEnd - vStart).normalized;
        float d = Vector3.Distance(vStart, vEnd);
        float t = Vector3.Dot(vVector2, vVector1);

        if (t <= 0)
        {
            return vStart;
        }

        if (t >= d)
        {
            return vEnd;
        }

        Vector3 vVector3 = vVector2 * t;
        Vector3 vClosestPoint = vStart + vVector3;
        return vClosestPoint;
    }

    private Vector2 getPointOnSegment(Vector2 s1, Vector2 s2, Vector2 p)
    {
        float l2 = (s1 - s2).sqrMagnitude;
        if (l2 == 0)
        {
            return s1;
        }
        // Parametric form of the same clamped projection, in 2D; t is kept within 0 to 1.
        float t = Mathf.Max(0, Mathf.Min(1, Vector2.Dot(p - s1, s2 - s1) / l2));
        return s1 + t * (s2 - s1);
    }

    public void setCameraZoom(float zoom) {
        this._cameraZoom = zoom;
    }

    public void setLookAtPlayer() {
        _lookAtPlayer = true;
    }

    public void setLookAtPosition(Vector3 position)
    {
        _lookAtPlayer = false;
        _lookAtPosition = position;
    }
}
