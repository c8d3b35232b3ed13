// Stand-in for Unity's materials, shaders, textures and sprites: a material keeps the properties set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader { get; set; }
		Material() : this((Shader)null) { }
		public Material(Shader shader) { this.shader = shader; name = ""; }
		// A copy of source; missing art (no source) gives a blank material.
		public Material(Material source) : this(source?.shader)
		{
			if (source == null) return;
			name = source.name;
			foreach (var p in source.properties) properties[p.Key] = p.Value;
		}

		T Get<T>(string name) { return properties.TryGetValue(name, out object v) && v is T t ? t : default(T); }
		public bool HasProperty(string name) { return properties.ContainsKey(name); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string name, Color value) { properties[name] = value; }
		public Color GetColor(string name) { return properties.ContainsKey(name) ? Get<Color>(name) : Color.white; }
		public void SetFloat(string name, float value) { properties[name] = value; }
		public float GetFloat(string name) { return Get<float>(name); }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
		public void SetTexture(string name, Texture value) { properties[name] = value; }
		public void SetTextureOffset(string name, Vector2 value) { properties[name + "_ST"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get<Vector2>(name + "_ST"); }
	}

	public class MaterialPropertyBlock { }

	public class Shader : Object
	{
		static readonly HashSet<string> keywords = new HashSet<string>();
		/// <summary>
		/// Any name gives a new shader here, unlike Unity, where an unknown name gives null, and
		/// two calls with one name give two different objects.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static int PropertyToID(string name) { return Animator.StringToHash(name); }
		public static void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { keywords.Remove(keyword); }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public static Texture2D whiteTexture { get; } = new Texture2D { width = 4, height = 4, name = "UnityWhite" };
	}

	public class Sprite : Object
	{
		public Rect rect { get; set; }
	}
}
