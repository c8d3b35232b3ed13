// Stand-in for Unity's coroutines and yield instructions, resumed by FrameLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object wait;
		int resumeFrame;
		float resumeTime;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
			FrameLoop.coroutines.Remove(this);
		}

		/// <summary>Resumes the coroutine if what it waits for is met in this phase of the frame.</summary>
		internal void Resume(FrameLoop.Phase phase)
		{
			if (done) return;
			if (owner.destroyed) { Stop(); return; }
			bool ready;
			if (wait is WaitForEndOfFrame) ready = phase == FrameLoop.Phase.EndOfFrame;
			else if (wait is WaitForFixedUpdate) ready = phase == FrameLoop.Phase.Fixed;
			else if (phase != FrameLoop.Phase.Update) ready = false;
			else if (wait is WaitForSeconds) ready = Time.time >= resumeTime && Time.frameCount >= resumeFrame;
			else if (wait is Coroutine c) ready = c.done;
			else if (wait is AsyncOperation op) ready = op.isDone;
			else ready = Time.frameCount >= resumeFrame;
			if (ready) Advance();
		}

		internal void Advance()
		{
			FrameLoop.depth++;
			try
			{
				while (!done)
				{
					if (stack.Count == 0) { Stop(); return; }
					IEnumerator top = stack.Peek();
					bool moved;
					try { moved = top.MoveNext(); }
					catch (Exception e) { Debug.LogException(e); Stop(); return; }
					if (done) return;
					if (!moved) { stack.Pop(); continue; }
					object y = top.Current;
					if (y is IEnumerator nested) { stack.Push(nested); continue; }
					wait = y;
					resumeFrame = Time.frameCount + 1;
					if (y is WaitForSeconds w) resumeTime = Time.time + w.seconds;
					return;
				}
			}
			finally { FrameLoop.depth--; }
		}
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < until) return true;
				until = -1f;
				return false;
			}
		}
	}

	public sealed partial class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed partial class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal Action onDone;
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress is fixed: 0 until done while allowSceneActivation is true, 0.9 while it is
		/// false; Unity reports the load's real progress, which stops at 0.9 when activation is
		/// held back.
		/// </summary>
		public float progress { get { return isDone ? 1f : allowSceneActivation ? 0f : 0.9f; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		/// <summary>
		/// A handler added after the operation is done is never called here; Unity calls such a
		/// handler at once.
		/// </summary>
		public event Action<AsyncOperation> completed;
		internal void Complete() { isDone = true; completed?.Invoke(this); }
	}
}
