// Stand-in for Unity's SceneManager: scenes by name or index; the host creates a scene's objects on sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public partial struct Scene
	{
		internal int handle;
		public string name { get { return handle > 0 ? SceneManager.names[handle - 1] : null; } }
		public int buildIndex { get { return handle > 0 ? Array.IndexOf(SceneManager.buildScenes, name) : -1; } }
		/// <summary>
		/// The path is made from the name alone, under Assets/Scenes, where Unity gives the scene
		/// asset's real path.
		/// </summary>
		public string path { get { return handle > 0 ? "Assets/Scenes/" + name + ".unity" : null; } }
		public bool isLoaded { get { return SceneManager.loaded.Contains(handle); } }
		public bool IsValid() { return handle > 0; }
		public int rootCount { get { return GetRootGameObjects().Length; } }
		public GameObject[] GetRootGameObjects()
		{
			int h = handle;
			return GameObject.all.Where(g => !g.destroyed && g.transform.parent == null && SceneManager.SceneOf(g).handle == h).ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.handle == b.handle; }
		public static bool operator !=(Scene a, Scene b) { return a.handle != b.handle; }
		public override bool Equals(object o) { return o is Scene s && s.handle == handle; }
		public override int GetHashCode() { return handle; }
	}

	public static partial class SceneManager
	{
		/// <summary>The scenes in build order (the host may set them); a scene index names one of these.</summary>
		public static string[] buildScenes = { "Loading", "MainMenu", "Game", "EmptyTransitionScene" };
		internal static readonly List<string> names = new List<string>();
		internal static readonly List<int> loaded = new List<int>();
		static Scene active = Named(buildScenes[0]);
		static int creating;
		const int DontDestroyHandle = -2;
		static SceneManager() { loaded.Add(active.handle); }

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		/// <summary>The scene that a new GameObject goes into: the one being loaded while its sceneLoaded handlers run, else the active one.</summary>
		internal static int NewObjectScene { get { return creating != 0 ? creating : active.handle; } }
		internal static Scene SceneOf(GameObject go)
		{
			GameObject root = go.transform.root.gameObject;
			// An object kept by DontDestroyOnLoad gets a scene with no name, which IsValid reports
			// as invalid; in Unity that scene is valid and named DontDestroyOnLoad.
			return new Scene { handle = root.dontDestroyOnLoad ? DontDestroyHandle : root.sceneHandle };
		}
		static Scene Named(string name)
		{
			int i = names.IndexOf(name);
			if (i < 0) { names.Add(name); i = names.Count - 1; }
			return new Scene { handle = i + 1 };
		}

		public static int sceneCount { get { return loaded.Count; } }
		public static int sceneCountInBuildSettings { get { return buildScenes.Length; } }
		public static Scene GetActiveScene() { return active; }
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			Scene old = active;
			active = scene;
			if (old != scene) activeSceneChanged?.Invoke(old, scene);
			return true;
		}
		public static Scene GetSceneAt(int index) { return new Scene { handle = loaded[index] }; }
		public static Scene GetSceneByName(string name) { int i = names.IndexOf(name); return i >= 0 && loaded.Contains(i + 1) ? new Scene { handle = i + 1 } : new Scene(); }
		public static Scene GetSceneByBuildIndex(int index) { return GetSceneByName(buildScenes[index]); }

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { LoadScene(buildScenes[sceneBuildIndex], mode); }
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			op.onDone = () => Load(sceneName, mode);
			FrameLoop.operations.Add(op);
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return LoadSceneAsync(buildScenes[sceneBuildIndex], mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			op.onDone = () => Load(sceneName, mode);
			FrameLoop.operations.Add(op);
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }
		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var op = new AsyncOperation();
			op.onDone = () => Unload(scene);
			FrameLoop.operations.Add(op);
			return op;
		}

		static void Unload(Scene scene)
		{
			// Unity refuses to unload the last loaded scene; here it is unloaded, and the active
			// scene then stays the one just unloaded.
			if (!loaded.Remove(scene.handle)) return;
			foreach (GameObject go in scene.GetRootGameObjects()) go.DestroyNow();
			if (active == scene && loaded.Count > 0) SetActiveScene(new Scene { handle = loaded[0] });
			sceneUnloaded?.Invoke(scene);
		}

		/// <summary>Loads the scene now: single mode destroys every object not kept by DontDestroyOnLoad.</summary>
		static void Load(string sceneName, LoadSceneMode mode)
		{
			// Any name loads here, even one missing from buildScenes, where Unity would fail to
			// load a scene that is not in the build.
			Scene scene = Named(sceneName);
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in GameObject.all.ToArray())
					if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) go.DestroyNow();
				foreach (int h in loaded.ToArray()) if (h != scene.handle) { loaded.Remove(h); sceneUnloaded?.Invoke(new Scene { handle = h }); }
			}
			if (!loaded.Contains(scene.handle)) loaded.Add(scene.handle);
			Time.levelLoadTime = Time.time;
			if (mode == LoadSceneMode.Single) SetActiveScene(scene);
			// The host builds the scene's objects in its handler: they wake once it has set their inspector values.
			foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded?.GetInvocationList() ?? new Delegate[0])
			{
				int depth = FrameLoop.depth;
				FrameLoop.depth = 0;
				creating = scene.handle;
				try { handler(scene, mode); }
				catch (Exception e) { Debug.LogException(e); }
				finally { FrameLoop.depth = depth; creating = 0; }
				FrameLoop.AwakePending();
			}
		}

		internal static void ResetScenes()
		{
			sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
			loaded.Clear();
			active = Named(buildScenes[0]);
			loaded.Add(active.handle);
		}
	}
}
