// Stand-in for Unity's UnityEngine.Events: events with runtime listeners and the inspector's persistent listeners (a method called by name on a target).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		// A persistent call: the method gets the inspector's argument if it has one, else the event's arguments (none if it takes none).
		[Serializable]
		class PersistentCall { public Object target; public string methodName; public object argument; }

		// Persistent listeners are serialized (Instantiate copies them); runtime ones are not.
		[SerializeField] List<PersistentCall> persistent = new List<PersistentCall>();
		protected readonly List<Delegate> listeners = new List<Delegate>();

		// The host's part of the inspector: wires a persistent listener.
		public void AddPersistentListener(Object target, string methodName, object argument = null)
		{
			persistent.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
		}
		public int GetPersistentEventCount() { return persistent.Count; }
		public string GetPersistentMethodName(int index) { return persistent[index].methodName; }
		public void RemoveAllListeners() { listeners.Clear(); }

		// Persistent listeners first, then a copy of the runtime ones (a listener may remove itself).
		protected List<Delegate> Raise(object[] args)
		{
			foreach (PersistentCall p in persistent.ToArray())
			{
				if (p.target == null) continue;
				object[] a = p.argument != null ? new[] { p.argument } : args;
				foreach (MethodInfo m in p.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == p.methodName && (m.GetParameters().Length == a.Length || m.GetParameters().Length == 0))
					{
						try { m.Invoke(p.target, m.GetParameters().Length == 0 ? new object[0] : a); }
						catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
						break;
					}
			}
			return new List<Delegate>(listeners);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { foreach (UnityAction l in Raise(new object[0])) l(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in Raise(new object[] { arg0 })) l(arg0); }
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { listeners.Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> l in Raise(new object[] { arg0, arg1 })) l(arg0, arg1); }
	}
}
