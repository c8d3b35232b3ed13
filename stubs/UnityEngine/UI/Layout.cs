// Stand-in for Unity's UnityEngine.UI layout: layout groups, fitters, masks and raycaster keep their settings (no layout pass).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
		public Vector2 spacing { get; set; }
		public int constraintCount { get; set; } = 2;
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour { }
	[RequireComponent(typeof(RectTransform))]
	public class RectMask2D : UIBehaviour { }
	public class GraphicRaycaster : UIBehaviour { }

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Empty in this stub; Unity marks the given RectTransform's layout for rebuild in the next
		/// layout pass.
		/// </summary>
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}

namespace UnityEngine
{
	public class RectOffset
	{
		public int left, right, top, bottom;
	}
}
