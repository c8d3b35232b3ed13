// Stand-in for Unity's ScriptableObject: a data asset created by CreateInstance; gets Awake/OnEnable.
using System;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type)
		{
			// An abstract type throws here, where Unity logs an error and returns null.
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = "";
			Cloner.InitSerialized(so);
			so.Call("Awake");
			so.Call("OnEnable");
			return so;
		}
		internal void Call(string message)
		{
			for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				var m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				try { m.Invoke(this, null); } catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
				return;
			}
		}
		internal override void DestroyNow() { if (!destroyed) Call("OnDestroy"); destroyed = true; }
	}
}
