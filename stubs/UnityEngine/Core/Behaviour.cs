// Stand-in for Unity's Behaviour: a component that can be enabled; drives the enable/disable messages.
using System.Linq;

namespace UnityEngine
{
	public partial class Behaviour : Component
	{
		bool enabledValue = true;
		internal bool enabledRaw { set { enabledValue = value; } }
		public bool enabled
		{
			get { return enabledValue; }
			set
			{
				if (enabledValue == value) return;
				enabledValue = value;
				if (this is MonoBehaviour mb && mb.awoken && !destroyed && gameObject.activeInHierarchy)
				{ if (value) mb.CallEnable(); else mb.CallDisable(); }
			}
		}
		public bool isActiveAndEnabled { get { return enabledValue && !destroyed && gameObject.activeInHierarchy; } }

		internal static void Added(Component c)
		{
			if (!(c is MonoBehaviour mb) || !c.gameObject.activeInHierarchy || c.transform.root.gameObject.isAsset) return; // a prefab asset gets no messages
			// Unity runs Awake inside AddComponent. Here, outside a frame and outside game or
			// plugin code, the component waits for AwakePending or the next Step.
			if (FrameLoop.WakeNow()) mb.Awaken(); else FrameLoop.pendingAwake.Add(mb);
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true).ToArray())
			{
				if (mb.destroyed) continue;
				if (!active) { mb.CallDisable(); mb.StopAllCoroutines(); }
				else if (!mb.gameObject.activeInHierarchy) continue;
				else if (!mb.awoken) { if (FrameLoop.WakeNow()) mb.Awaken(); else FrameLoop.pendingAwake.Add(mb); }
				else if (mb.enabled) mb.CallEnable();
			}
		}

		internal static void Disable(Component c) { if (c is MonoBehaviour mb) mb.CallDisable(); }
	}
}
