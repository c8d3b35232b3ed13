// Stand-in for Unity's player loop: the host steps frames of a fixed 1/60 s (deterministic; tests step it).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static partial class FrameLoop
	{
		public const float FrameTime = 1f / 60f;
		internal enum Phase { Fixed, Update, EndOfFrame }
		internal class Invocation { public MonoBehaviour owner; public string method; public float due, repeat; }

		internal static int depth;
		internal static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invocations = new List<Invocation>();
		internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
		static float fixedAccumulator;

		/// <summary>Engine parts that are not MonoBehaviours (navigation, animation...) hook their per-frame work here.</summary>
		internal static event Action Updated;
		/// <summary>Engine parts with static state clear it here on Reset.</summary>
		internal static event Action Resetting;

		/// <summary>Whether a component added or activated now wakes at once, as in Unity: inside a frame, or when the game's own code
		/// (or a plugin's) asks. The host's code outside a frame (a test, the start) sets inspector values first: those wake on the next Step.</summary>
		internal static bool WakeNow()
		{
			if (depth > 0) return true;
			foreach (System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace(1, false).GetFrames())
			{
				System.Reflection.Assembly assembly = frame.GetMethod()?.DeclaringType?.Assembly;
				if (assembly == null || assembly == typeof(FrameLoop).Assembly) continue;
				string name = assembly.GetName().Name;
				return name == "Game" || name == "Plugins";
			}
			return false;
		}

		static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

		static void Send(string message, bool startedOnly = true)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (Runs(mb) && (mb.started || !startedOnly)) Messages.Send(mb, message);
		}

		static void RunCoroutines(Phase phase) { foreach (Coroutine c in coroutines.ToArray()) c.Resume(phase); }

		public static void Run(int frames) { for (int i = 0; i < frames; i++) Step(); }

		public static void Step()
		{
			depth++;
			try
			{
				Time.Advance(FrameTime);
				AwakePending();
				foreach (AsyncOperation op in operations.ToArray())
					if (op.allowSceneActivation) { operations.Remove(op); op.onDone?.Invoke(); op.Complete(); }
				foreach (MonoBehaviour mb in behaviours.ToArray())
					if (Runs(mb) && !mb.started) { mb.started = true; Messages.Send(mb, "Start"); }
				fixedAccumulator += Time.deltaTime;
				while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
				{
					fixedAccumulator -= Time.fixedDeltaTime;
					Time.inFixedStep = true;
					Time.fixedTime += Time.fixedDeltaTime;
					Send("FixedUpdate");
					Rigidbody.Simulate();
					Physics.Triggers();
					RunCoroutines(Phase.Fixed);
					Time.inFixedStep = false;
				}
				Send("Update");
				Updated?.Invoke();
				foreach (Invocation i in invocations.ToArray())
				{
					if (i.due > Time.time || !invocations.Contains(i)) continue;
					if (i.repeat > 0f) i.due += i.repeat; else invocations.Remove(i);
					if (!i.owner.destroyed) Messages.Invoke(i.owner, i.method, null, false);
				}
				RunCoroutines(Phase.Update);
				Send("LateUpdate");
				RunCoroutines(Phase.EndOfFrame);
				foreach (var d in destroyQueue.ToArray())
					if (d.Value <= Time.time) { destroyQueue.Remove(d); d.Key.DestroyNow(); }
			}
			finally { depth--; }
		}

		/// <summary>Wakes the components that the host added outside a frame (Awake, OnEnable), once their inspector values are set.</summary>
		internal static void AwakePending()
		{
			depth++;
			try
			{
				foreach (MonoBehaviour mb in pendingAwake.ToArray())
				{
					pendingAwake.Remove(mb);
					if (!mb.destroyed && mb.gameObject.activeInHierarchy) mb.Awaken();
				}
			}
			finally { depth--; }
		}

		/// <summary>The player leaves the app or comes back (the device's home button): OnApplicationPause and OnApplicationFocus.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "OnApplicationFocus", !paused);
			foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "OnApplicationPause", paused);
		}

		/// <summary>The app quits: OnApplicationQuit, then PlayerPrefs are written, as Unity does.</summary>
		public static void Quit()
		{
			// Unlike Unity, quitting destroys nothing: no OnDisable or OnDestroy follows, and the
			// behaviours keep running on the next Step.
			foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		static MonoBehaviour[] Live() { return behaviours.Where(mb => !mb.destroyed && mb.gameObject.activeInHierarchy).ToArray(); }

		public static void Reset()
		{
			foreach (GameObject go in GameObject.all.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			GameObject.all.Clear();
			pendingAwake.Clear(); behaviours.Clear(); coroutines.Clear(); invocations.Clear(); destroyQueue.Clear(); operations.Clear();
			fixedAccumulator = 0f;
			depth = 0;
			Time.ResetClock();
			// A fixed seed gives the same random numbers on every run; Unity seeds its generator
			// differently at each start.
			Random.InitState(0);
			Debug.isDebugBuild = true;
			PlayerPrefs.Reload();
			Resources.loaded.Clear();
			SceneManagement.SceneManager.ResetScenes();
			Resetting?.Invoke();
		}
	}
}
