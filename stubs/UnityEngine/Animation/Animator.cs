// Stand-in for Unity's Animator: keeps its parameters, layer weights and the state last played (no animation is evaluated). The events of the clip that a
// trigger plays (its controller's data, which the prefab lists in m_TriggerEvents) are sent to the object's scripts at their times after the trigger; a bool that the
// prefab lists in m_BoolStates plays its state while it is true, as the controller's transitions do.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		readonly List<string> layers = new List<string> { "Base Layer" };
		string state = "";
		public float speed { get; set; } = 1f;
		public Avatar avatar { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }

		public static int StringToHash(string name)
		{
			int h = 23;
			foreach (char c in name) h = h * 31 + c;
			return h;
		}

		T Get<T>(int id) { return parameters.TryGetValue(id, out object v) && v is T t ? t : default(T); }
		public void SetBool(string name, bool value)
		{
			parameters[StringToHash(name)] = value;
			foreach (BoolState b in m_BoolStates) if (b.parameter == name) state = value ? b.state : "";
		}
		[System.Serializable]
		public class BoolState { public string parameter, state; }
		[SerializeField] BoolState[] m_BoolStates = new BoolState[0];
		public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
		public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
		// Damped: moves the value toward the target as Unity's damper does over deltaTime.
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { float v = GetFloat(name); SetFloat(name, dampTime <= 0 ? value : v + (value - v) * Mathf.Clamp01(deltaTime / dampTime)); }
		public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
		public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id)
		{
			parameters[id] = true;
			foreach (TriggerEvent e in m_TriggerEvents) if (StringToHash(e.trigger) == id) due.Add((this, Time.time + e.time, e));
		}

		/// <summary>An event of the clip that the trigger plays: the method called on the object's scripts, its time after the trigger, its string argument.</summary>
		[System.Serializable]
		public class TriggerEvent { public string trigger, functionName, stringParameter; public float time; }
		[SerializeField] TriggerEvent[] m_TriggerEvents = new TriggerEvent[0];
		static readonly List<(Animator animator, float time, TriggerEvent e)> due = new List<(Animator, float, TriggerEvent)>();
		static readonly bool hooked = HostState.OnReset(() => due.Clear()) && Hook();
		static bool Hook() { FrameLoop.Updated += Fire; return true; }
		static void Fire()
		{
			foreach (var d in due.ToArray())
				if (d.time <= Time.time && due.Remove(d) && d.animator != null && d.animator.enabled && d.animator.gameObject.activeInHierarchy)
					d.animator.gameObject.SendMessage(d.e.functionName, string.IsNullOrEmpty(d.e.stringParameter) ? null : d.e.stringParameter, SendMessageOptions.DontRequireReceiver);
		}
		public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }

		public int GetLayerIndex(string layerName) { if (!layers.Contains(layerName)) layers.Add(layerName); return layers.IndexOf(layerName); }
		public void SetLayerWeight(int layerIndex, float weight) { layerWeights[layerIndex] = weight; }
		public void Play(string stateName) { state = stateName; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(state); }
		public void Rebind() { parameters.Clear(); state = ""; }
		public void Update(float deltaTime) { }
	}

	public struct AnimatorStateInfo
	{
		readonly string name;
		public AnimatorStateInfo(string name) { this.name = name; }
		public bool IsName(string name) { return this.name == name; }
	}

	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
	public class Avatar : Object { }
}
