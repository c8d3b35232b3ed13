using UnityEngine;
using System.Collections;

public class ProximityExploder : SelfExploder {
	public float detectionRange;
	public HealthType detectionType;

	public LineRenderer detectionLineRenderer;
	private float _detectionLineRadius;
	private bool onGround = false;

	private RaycastHit[] hits;

	protected override void Start() {
		base.Start();
		// Kept hidden until the exploder becomes active.
		if (detectionLineRenderer) {
			detectionLineRenderer.enabled = false;
			detectionLineRenderer.positionCount = 37;
		}
	}

	public override void reset() {
		base.reset();
		onGround = false;
	}

	protected override void Update() {
		// if you are close to target and active, blow up!
		GameObject target = null;
		if (onGround) {
			// Proximity detonation is only checked after ArmProximity has run.
			target = LevelInfo.Instance.findClosestPriorityAdjusted(transform.position, false, detectionType, detectionRange);
		}
		if (target != null) {
			// Runs before base.Update so the detonation happens this frame.
			explode();
		}

		base.Update();
		
		// since _isActive was already set in update, also render the detection range
		if (_isActive && detectionLineRenderer) {
			if (_detectionLineRadius < detectionRange) {
				// Grows at twice the range per second, reaching full size in half a second.
				_detectionLineRadius += detectionRange * Time.deltaTime * 2;
				_detectionLineRadius = Mathf.Min(_detectionLineRadius, detectionRange);
			}

			detectionLineRenderer.enabled = true;
			// Runs from 0 at activation to 1 when lifeTime is reached, so the wobble grows toward
			// the end.
			float progress = (Time.time - _lifeStart) / lifeTime;
			var points = Utils.getCirclePoints(_movementHandler && _movementHandler.movementVector.HasValue ? _movementHandler.movementVector.Value : transform.position, _detectionLineRadius, 36);

			// optional oscillation when life is closer to end
			for (int i = 1; drawLifeWarning && i < points.Length; ++i) {
				points[i].y += Mathf.Sin(Time.time * 10 * progress + i * 3 * progress) * 0.3f * progress;
			}
			// connect the end point with the start point
			points[0] = points[points.Length-1];
			detectionLineRenderer.SetPositions(points);
		}

		if (!onGround) {
			// See if we are now on the ground
			hits = Physics.RaycastAll(transform.position, Vector3.down, 10f);
			foreach (var h in hits) {
				if (h.collider.gameObject.layer == 12) {
					this.GetComponent<Collider>().enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Does not call the base method, so the base Player check, collision sound and tick start
	/// never run here.
	/// </summary>
	protected override void OnCollisionEnter(Collision collision) {
		// on first collision with the floor, enable the proxy detection
		// shouldn't collide with too many things at once (like player, map walls, etc), so add a minor delay
		if (collision.gameObject.layer == 8) {
			StartCoroutine(ArmProximity());
		}
		// Contact only explodes or starts the timer once armed.
		if (explodeOnCollision && onGround) {
			explode();
		}
		if (triggerOnCollision && !_isActive && onGround) {
			_isActive = true;
			_lifeStart = Time.time;
		}
	}

	private IEnumerator ArmProximity() {
		// The one-second delay lets the initial overlaps with nearby objects settle before
		// proximity detection starts.
		yield return CoroutineUtils.General.WaitFor1000Ms;
		onGround = true;
		// The layer switch happens only at arming, after the delay.
		gameObject.layer = 2;
	}
}
