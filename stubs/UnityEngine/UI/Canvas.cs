// Stand-in for Unity's Canvas and CanvasGroup: they keep their settings (nothing is drawn).
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour
	{
		public float scaleFactor { get; set; } = 1f;
		public bool overrideSorting { get; set; }
		public int sortingLayerID { get; set; }
		public static void ForceUpdateCanvases() { }
	}

	[RequireComponent(typeof(RectTransform))]
	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}
