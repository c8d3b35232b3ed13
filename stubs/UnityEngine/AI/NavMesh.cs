// Stand-in for Unity's navigation: the whole world is walkable; paths are straight lines; an agent walks toward its destination at its speed each frame.
namespace UnityEngine.AI
{
	public static class NavMesh
	{
		public const int AllAreas = -1;

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition };
			return true;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.corners = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public struct NavMeshHit { public Vector3 position { get; set; } }

	public class NavMeshPath
	{
		public Vector3[] corners { get; internal set; } = new Vector3[0];
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
	}

	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	// A MonoBehaviour here so that the frame loop moves it in its Update.
	public class NavMeshAgent : MonoBehaviour
	{
		bool hasDestination;
		public float speed { get; set; } = 3.5f;
		public float stoppingDistance { get; set; }
		public bool isStopped { get; set; }
		public Vector3 velocity { get; set; }
		Vector3 target;
		public Vector3 destination { get { return hasDestination ? target : transform.position; } set { SetDestination(value); } } // with no path, where it stands, as Unity's

		public bool SetDestination(Vector3 target) { this.target = target; hasDestination = true; return true; }
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return NavMesh.CalculatePath(transform.position, targetPosition, NavMesh.AllAreas, path); }
		public bool Warp(Vector3 newPosition) { transform.position = newPosition; hasDestination = false; velocity = Vector3.zero; return true; }

		void Update()
		{
			velocity = Vector3.zero;
			if (!hasDestination || isStopped) return;
			Vector3 to = destination - transform.position;
			if (to.magnitude <= stoppingDistance) return;
			Vector3 step = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime) - transform.position;
			transform.position += step;
			velocity = step / Time.deltaTime;
		}
	}

	public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }

	// Stand-in for the NavMeshComponents package's NavMeshSurface: keeps its settings; the whole world is walkable already.
	public class NavMeshSurface : MonoBehaviour
	{
		public LayerMask layerMask { get; set; } = -1;
		public NavMeshCollectGeometry useGeometry { get; set; }
		public void BuildNavMesh() { }
	}
}
