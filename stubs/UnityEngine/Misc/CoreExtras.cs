// Stand-in for Unity: the members of the core's types that the rest of the engine adds (hide flags, obsolete aliases, transform matrices, colour strings).
using System;

namespace UnityEngine
{
	public partial class Object
	{
		/// <summary>
		/// The value is only stored, and nothing in this property hides, locks or keeps the object
		/// from being saved or unloaded, whereas in Unity the flags change those things.
		/// </summary>
		public HideFlags hideFlags { get; set; }
		public static void DestroyObject(Object obj) { Destroy(obj); }
	}

	public partial class ScriptableObject
	{
		// By class name, as Unity does: the ScriptableObject type of that name in the loaded assemblies.
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
					if (t != null && t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
			}
			Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
			return null;
		}
	}

	public sealed partial class GameObject
	{
		public bool active { get { return activeSelf; } set { SetActive(value); } }
	}

	public partial class Transform
	{
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.Affine(TransformPoint); } }
		public Matrix4x4 worldToLocalMatrix { get { return Matrix4x4.Affine(InverseTransformPoint); } }
	}

	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public static class ColorUtility
	{
		public static string ToHtmlStringRGB(Color color) { Color32 c = color; return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b); }
		public static string ToHtmlStringRGBA(Color color) { Color32 c = color; return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a); }
	}
}

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public struct RectInt
	{
		public int x, y, width, height;
		public RectInt(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public RectInt(Vector2Int position, Vector2Int size) : this(position.x, position.y, size.x, size.y) { }
		public Vector2Int position { get { return new Vector2Int(x, y); } set { x = value.x; y = value.y; } }
		public Vector2Int size { get { return new Vector2Int(width, height); } set { width = value.x; height = value.y; } }
	}
}
