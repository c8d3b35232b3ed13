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
		// A persistent call: the method gets the inspector's argument if it has one (in a JSON asset an object's name, its component if the method takes one, or a value as a string), else the
		// event's arguments (none if it takes none). A GameObject target's method is its own or that of the first component that has it.
		[Serializable]
		class PersistentCall { public Object target; public string methodName; public Object objectArgument; public string stringArgument; public object argument; }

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

		/// <summary>The target's method of that name that takes the arguments (a string stands for a number, a flag or an enum), or none.</summary>
		static MethodInfo Method(Object target, string name, object[] a)
		{
			foreach (MethodInfo m in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (m.Name != name || ps.Length != a.Length && ps.Length != 0) continue;
				if (ps.Length == 0 || a[0] == null || ps[0].ParameterType.IsInstanceOfType(a[0]) || a[0] is GameObject go && go.GetComponent(ps[0].ParameterType) != null
					|| a[0] is string && (ps[0].ParameterType.IsEnum || ps[0].ParameterType.IsPrimitive)) return m;
			}
			return null;
		}

		// Persistent listeners first, then a copy of the runtime ones (a listener may remove itself).
		protected List<Delegate> Raise(object[] args)
		{
			foreach (PersistentCall p in persistent.ToArray())
			{
				if (p.target == null) continue;
				object given = p.argument ?? (p.objectArgument != null ? p.objectArgument : (object)p.stringArgument);
				object[] a = given != null ? new[] { given } : args;
				Object target = p.target;
				MethodInfo m = Method(target, p.methodName, a);
				if (m == null && target is GameObject go)
					foreach (Component c in go.GetComponents<Component>()) if ((m = Method(c, p.methodName, a)) != null) { target = c; break; }
				if (m == null) continue;
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && given is GameObject holder && !ps[0].ParameterType.IsInstanceOfType(holder)) a = new object[] { holder.GetComponent(ps[0].ParameterType) };
				if (ps.Length == 1 && given is string text && ps[0].ParameterType != typeof(string))
					a = new[] { ps[0].ParameterType.IsEnum ? Enum.Parse(ps[0].ParameterType, text) : Convert.ChangeType(text, ps[0].ParameterType, System.Globalization.CultureInfo.InvariantCulture) };
				try { m.Invoke(target, ps.Length == 0 ? new object[0] : a); }
				catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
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
