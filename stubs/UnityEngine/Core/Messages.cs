// Stand-in for Unity's message dispatch: calls a MonoBehaviour's method by name (private ones too).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static MethodInfo Find(Type type, string name, bool withArg)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			if (!cache.TryGetValue(key, out MethodInfo[] found))
			{
				found = new MethodInfo[2];
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(Flags))
					{
						int n = m.GetParameters().Length;
						if (m.Name == name && n <= 1 && !m.ContainsGenericParameters && found[n] == null) found[n] = m;
					}
				cache[key] = found;
			}
			return withArg ? found[1] ?? found[0] : found[0] ?? found[1];
		}

		/// <summary>Calls the method; returns what it returned (null if there is none).</summary>
		internal static object Invoke(MonoBehaviour target, string name, object arg, bool withArg)
		{
			MethodInfo m = Find(target.GetType(), name, withArg);
			if (m == null) return null;
			object[] args = new object[0];
			if (m.GetParameters().Length == 1)
			{
				Type p = m.GetParameters()[0].ParameterType;
				args = new[] { arg ?? (p.IsValueType ? Activator.CreateInstance(p) : null) };
			}
			FrameLoop.depth++;
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
			finally { FrameLoop.depth--; }
		}

		/// <summary>Sends a message as Unity does: true if the target has the method; a returned IEnumerator runs as a coroutine.</summary>
		internal static bool Send(MonoBehaviour target, string name, object arg = null)
		{
			if (Find(target.GetType(), name, arg != null) == null) return false;
			if (Invoke(target, name, arg, arg != null) is IEnumerator routine && !target.destroyed && target.gameObject.activeInHierarchy)
				target.StartCoroutine(routine);
			return true;
		}
	}
}
