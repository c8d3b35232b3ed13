// Stand-in for Unity's MonoBehaviour: messages by name, coroutines, Invoke, run by FrameLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, enableCalled;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		public bool useGUILayout { get; set; } = true;

		internal void Awaken()
		{
			if (awoken || destroyed) return;
			awoken = true;
			FrameLoop.behaviours.Add(this);
			FrameLoop.depth++;
			try
			{
				Messages.Send(this, "Awake");
				if (enabled && !destroyed && gameObject.activeInHierarchy) CallEnable();
			}
			finally { FrameLoop.depth--; }
		}
		internal void CallEnable() { if (enableCalled) return; enableCalled = true; Messages.Send(this, "OnEnable"); }
		internal void CallDisable() { if (!enableCalled) return; enableCalled = false; Messages.Send(this, "OnDisable"); }
		internal void Destroyed()
		{
			CallDisable();
			StopAllCoroutines();
			CancelInvoke();
			if (awoken) Messages.Send(this, "OnDestroy");
			FrameLoop.behaviours.Remove(this);
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			coroutines.Add(c);
			FrameLoop.coroutines.Add(c);
			c.Advance();
			return c;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var routine = Messages.Invoke(this, methodName, value, true) as IEnumerator;
			if (routine == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			Coroutine c = StartCoroutine(routine);
			if (c != null) c.methodName = methodName;
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines.ToArray()) if (c.root == routine) c.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in coroutines.ToArray()) if (c.methodName == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			FrameLoop.invocations.Add(new FrameLoop.Invocation { owner = this, method = methodName, due = Time.time + Mathf.Max(0f, time), repeat = repeatRate });
		}
		public void CancelInvoke() { FrameLoop.invocations.RemoveAll(i => i.owner == (object)this); }
		public void CancelInvoke(string methodName) { FrameLoop.invocations.RemoveAll(i => i.owner == (object)this && i.method == methodName); }
		public bool IsInvoking() { return FrameLoop.invocations.Any(i => i.owner == (object)this); }
		public bool IsInvoking(string methodName) { return FrameLoop.invocations.Any(i => i.owner == (object)this && i.method == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}
}
