// Stand-in for Unity's physics, not a physics engine: casts and overlaps test the colliders' world bounds (axis-aligned boxes: a rotated
// BoxCollider counts as the box that holds it, as its bounds say; a cast sphere or box counts as its bounding box); a non-kinematic Rigidbody
// moves in the fixed step by its velocity (gravity, the prefab's m_Drag, frozen axes), axis by axis, its collider stopping at the first solid
// collider in its way (that axis' speed is lost; OnCollisionEnter to both sides when the contact begins). In the fixed step, a trigger collider and a
// collider whose bounds meet it, one of them with a Rigidbody, send OnTriggerEnter, then OnTriggerStay each step, and OnTriggerExit when they part, to both sides.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Physics
	{
		const float Inf = float.PositiveInfinity;
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return Raycast(origin, direction, out _, maxDistance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return Nearest(Cast(origin, direction, Vector3.zero, maxDistance, layerMask), out hitInfo); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return Cast(origin, direction, Vector3.zero, maxDistance, layerMask).ToArray(); }
		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = Cast(origin, direction, Vector3.zero, maxDistance, layerMask);
			int n = Mathf.Min(hits.Count, results.Length);
			hits.CopyTo(0, results, 0, n);
			return n;
		}
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return Nearest(Cast(origin, direction, Vector3.one * radius, maxDistance, layerMask), out hitInfo); }
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask); }
		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask); }
		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers) { return Cast(origin, direction, Vector3.one * radius, maxDistance, layerMask, true).ToArray(); }
		public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction) { return Cast(center, direction, halfExtents, Inf, DefaultRaycastLayers, true).ToArray(); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = ~0) { return Colliders(layerMask).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray(); }
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) { return OverlapSphere(position, radius, layerMask).Length > 0; }

		/// <summary>The enabled colliders of active objects on the mask's layers.</summary>
		internal static IEnumerable<Collider> Colliders(int layerMask)
		{
			return GameObject.all.Where(go => go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
				.SelectMany(go => go.components.OfType<Collider>()).Where(c => c.enabled && !c.destroyed);
		}

		/// <summary>The trigger pairs that touched at the last fixed step.</summary>
		static HashSet<(Collider, Collider)> triggering = new HashSet<(Collider, Collider)>();
		static readonly bool resets = HostState.OnReset(() => triggering.Clear());

		/// <summary>The fixed step's trigger messages: each trigger collider and collider whose bounds meet, one of them with a Rigidbody (not the same one),
		/// send OnTriggerEnter when they begin to touch, OnTriggerStay while they touch, OnTriggerExit when they part, to both sides.</summary>
		internal static void Triggers()
		{
			Collider[] all = Colliders(~0).ToArray();
			Rigidbody[] bodies = all.Select(c => c.GetComponentInParent<Rigidbody>()).ToArray();
			var touching = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Length; i++)
			{
				if (bodies[i] == null) continue;
				Bounds bounds = all[i].bounds;
				for (int j = 0; j < all.Length; j++)
					if ((all[i].isTrigger || all[j].isTrigger) && bodies[j] != bodies[i] && !touching.Contains((all[j], all[i])) && all[j].bounds.Intersects(bounds)) touching.Add((all[i], all[j]));
			}
			foreach (var pair in touching)
				Trigger(pair, triggering.Contains(pair) || triggering.Contains((pair.Item2, pair.Item1)) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (var pair in triggering)
				if (!touching.Contains(pair) && !touching.Contains((pair.Item2, pair.Item1))) Trigger(pair, "OnTriggerExit");
			triggering = touching;
		}

		static void Trigger((Collider a, Collider b) pair, string message)
		{
			if (Touchable(pair.a) && Touchable(pair.b)) pair.a.gameObject.SendMessage(message, pair.b, SendMessageOptions.DontRequireReceiver);
			if (Touchable(pair.a) && Touchable(pair.b)) pair.b.gameObject.SendMessage(message, pair.a, SendMessageOptions.DontRequireReceiver);
		}

		static bool Touchable(Collider c) { return !c.destroyed && c.enabled && c.gameObject.activeInHierarchy; }

		static bool Nearest(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.FirstOrDefault(); return hits.Count > 0; }

		/// <summary>Sweeps a box of half size `grow` (zero: a ray) from origin; hits sorted by distance. Colliders that the cast starts in (or on) are left out,
		/// or, for the sphere and box *All casts (withStarting), reported at distance 0 with the normal against the sweep, as Unity does.</summary>
		internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, Vector3 grow, float maxDistance, int layerMask, bool withStarting = false)
		{
			Vector3 dir = direction.normalized;
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask))
			{
				Bounds b = c.bounds;
				float t = Enter(origin, dir, new Bounds(b.center, b.size + 2f * grow), out Vector3 normal);
				if (t <= 0f && !float.IsNegativeInfinity(t) && withStarting) hits.Add(new RaycastHit { collider = c, normal = -dir });
				else if (t > 0f && t <= maxDistance)
					hits.Add(new RaycastHit { collider = c, distance = t, normal = normal, point = grow == Vector3.zero ? origin + dir * t : b.ClosestPoint(origin + dir * t) });
			}
			return hits.OrderBy(h => h.distance).ToList();
		}

		/// <summary>Where a ray enters a box (slab method) and the face's normal; negative when it starts inside, -Infinity on a miss.</summary>
		internal static float Enter(Vector3 origin, Vector3 dir, Bounds box, out Vector3 normal)
		{
			float enter = float.NegativeInfinity, exit = Inf;
			Vector3 min = box.min, max = box.max;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(dir[i]) < 1e-8f)
				{
					if (origin[i] < min[i] || origin[i] > max[i]) return float.NegativeInfinity;
					continue;
				}
				float near = ((dir[i] > 0f ? min[i] : max[i]) - origin[i]) / dir[i], far = ((dir[i] > 0f ? max[i] : min[i]) - origin[i]) / dir[i];
				if (near > enter) { enter = near; normal = Vector3.zero; normal[i] = dir[i] > 0f ? -1f : 1f; }
				exit = Mathf.Min(exit, far);
			}
			return enter <= exit && exit >= 0f ? enter : float.NegativeInfinity;
		}
	}

	public struct Ray
	{
		public Vector3 origin { get; set; }
		Vector3 dir;
		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public class Collider : Component
	{
		[SerializeField] bool m_IsTrigger;
		public bool enabled { get; set; } = true;
		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		[SerializeField] Vector3 m_Center, m_Size = Vector3.one;
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		/// <summary>The world box that holds the collider's box, placed, scaled and turned by its transform.</summary>
		public override Bounds bounds
		{
			get
			{
				Vector3 half = Vector3.Scale(size, transform.lossyScale) * 0.5f, extents = Vector3.zero;
				Quaternion rotation = transform.rotation;
				for (int i = 0; i < 3; i++)
				{
					Vector3 axis = Vector3.zero;
					axis[i] = half[i];
					axis = rotation * axis;
					extents += new Vector3(Mathf.Abs(axis.x), Mathf.Abs(axis.y), Mathf.Abs(axis.z));
				}
				return new Bounds(transform.TransformPoint(center), extents * 2f);
			}
		}
	}
	public class Collision
	{
		public Collider collider { get; set; }
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		[SerializeField] bool m_IsKinematic, m_UseGravity = true;
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
		public RigidbodyConstraints constraints { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		[SerializeField] float m_Drag;
		readonly HashSet<Collider> touching = new HashSet<Collider>();
		public void MovePosition(Vector3 position) { transform.position = position; }
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { if (mode == ForceMode.Impulse || mode == ForceMode.VelocityChange) velocity += force; }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) { }

		/// <summary>The fixed step: each active non-kinematic body moves by its velocity, after gravity.</summary>
		internal static void Simulate()
		{
			foreach (Rigidbody body in GameObject.all.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<Rigidbody>()).ToArray())
				if (!body.destroyed && !body.isKinematic) body.Move(Time.fixedDeltaTime);
		}

		/// <summary>Moves axis by axis; the body's collider (if any) stops at the nearest solid collider on the way, losing that axis' speed.
		/// Both sides get OnCollisionEnter when a contact begins.</summary>
		void Move(float dt)
		{
			if (useGravity) velocity += Physics.gravity * dt;
			Vector3 v = velocity * Mathf.Clamp01(1f - m_Drag * dt);
			Collider own = GetComponent<Collider>();
			var contacts = new HashSet<Collider>();
			for (int i = 0; i < 3; i++)
			{
				if ((constraints & (RigidbodyConstraints)(2 << i)) != 0) v[i] = 0f;
				if (v[i] == 0f) continue;
				Vector3 dir = Vector3.zero, step = Vector3.zero;
				dir[i] = Mathf.Sign(v[i]);
				float distance = Mathf.Abs(v[i]) * dt;
				if (own != null && own.enabled && !own.isTrigger)
				{
					Bounds b = own.bounds;
					Collider hit = null;
					foreach (Collider c in Physics.Colliders(~0).Where(c => !c.isTrigger && c.GetComponentInParent<Rigidbody>() != this))
					{
						Bounds other = c.bounds;
						float t = Physics.Enter(b.center, dir, new Bounds(other.center, other.size + b.size), out _);
						if (t < -1e-4f || t > distance) continue;
						distance = Mathf.Max(t, 0f);
						hit = c;
					}
					if (hit != null) { contacts.Add(hit); v[i] = 0f; }
				}
				step[i] = dir[i] * distance;
				transform.position += step;
			}
			velocity = v;
			foreach (Collider c in contacts.Where(c => !touching.Contains(c)).ToArray())
			{
				c.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = own }, SendMessageOptions.DontRequireReceiver);
				gameObject.SendMessage("OnCollisionEnter", new Collision { collider = c }, SendMessageOptions.DontRequireReceiver);
			}
			touching.Clear();
			touching.UnionWith(contacts);
		}
	}

	[System.Flags]
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
}
