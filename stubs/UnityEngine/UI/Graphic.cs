// Stand-in for Unity's UnityEngine.UI graphics: Graphic (on a RectTransform), MaskableGraphic, Text, Image, RawImage, VertexHelper.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual void SetMaterialDirty() { }
		public virtual void SetVerticesDirty() { }
		protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		string content = "";
		// Unity's Text turns a null into an empty text.
		public virtual string text { get { return content; } set { content = value ?? ""; } }
		public int fontSize { get; set; } = 14;
		// No text layout here: about half the font size a character.
		public virtual float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
	}

	public class Image : MaskableGraphic
	{
		public enum OriginHorizontal { Left, Right }
		public Sprite sprite { get; set; }
		public int fillOrigin { get; set; }
		public float fillAmount { get { return fill; } set { fill = Mathf.Clamp01(value); } }
		float fill = 1f;
		public void SetNativeSize() { if (sprite != null && rectTransform != null) rectTransform.sizeDelta = sprite.rect.size; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class VertexHelper
	{
		public void Clear() { }
	}
}
