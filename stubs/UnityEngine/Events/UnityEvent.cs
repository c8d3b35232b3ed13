// Stand-in for Unity's UnityEngine.Events: events with runtime listeners and the inspector's persistent (target, method) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		// Persistent listeners are serialized (Instantiate copies them); runtime ones are not.
		List<KeyValuePair<Object, string>> persistent = new List<KeyValuePair<Object, string>>();
		protected readonly List<Delegate> listeners = new List<Delegate>();

		// The host's part of the inspector: wires a persistent listener (a method called by name on target).
		public void AddPersistentListener(Object target, string methodName) { persistent.Add(new KeyValuePair<Object, string>(target, methodName)); }
		public int GetPersistentEventCount() { return persistent.Count; }
		public string GetPersistentMethodName(int index) { return persistent[index].Value; }
		public void RemoveAllListeners() { listeners.Clear(); }

		protected void Raise(object[] args)
		{
			foreach (var p in persistent)
				if (p.Key != null)
					p.Key.GetType().GetMethod(p.Value, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(p.Key, null);
			foreach (var l in listeners.ToArray())
				l.DynamicInvoke(args);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { Raise(new object[0]); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { Raise(new object[] { arg0 }); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { Raise(new object[] { arg0, arg1 }); }
	}
}
