// Stand-in for Unity's immediate-mode GUI, Gizmos and Graphics: nothing is drawn; buttons are never pressed; TextEditor copies to the clipboard buffer.
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void DrawTexture(Rect position, Texture image) { }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static void EndScrollView() { }
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		/// <summary>
		/// Returns the text unchanged; Unity's returns the text as the user edited it.
		/// </summary>
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
	}

	public class GUILayoutOption { }

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public FontStyle fontStyle { get; set; }
		public float fixedWidth { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public class GUIStyleState { public Color textColor { get; set; } }

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public static class GUIUtility
	{
		/// <summary>
		/// A plain string here; Unity's is the system clipboard.
		/// </summary>
		public static string systemCopyBuffer { get; set; } = "";
	}

	public class TextEditor
	{
		int start, end;
		public string text { get; set; } = "";
		public void SelectAll() { start = 0; end = text.Length; }
		public void Copy() { if (end > start) GUIUtility.systemCopyBuffer = text.Substring(start, end - start); }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class SortingLayer
	{
		/// <summary>
		/// Hashes the name; Unity's looks it up among the project's sorting layers.
		/// </summary>
		public static int NameToID(string name) { return Animator.StringToHash(name); }
	}
}
