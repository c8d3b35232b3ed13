// Stand-in for Unity's prefab and scene assets: builds a GameObject tree from a .json asset, and gives the references that an asset leaves empty blank parts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Prefabs
	{
		/// <summary>How deep script parts hold other script parts that get blank parts.</summary>
		const int Depth = 2;

		/// <summary>An asset's object: "m_Name", "m_IsActive", "m_TagString", "m_Layer", "m_Components" (each its class in "m_Script" with its values
		/// over the class's preset; a Transform its "m_LocalPosition" and "m_LocalRotation", a RectTransform its "m_SizeDelta") and "m_Children" (objects, or the Resources path of a .json whose object, or array of objects, is placed there). A reference names
		/// an object of the asset (its component of the field's type, added if it has none), else it is a Resources path. Where "m_BlankParts"
		/// is true (for the object and those under it), the references that the asset leaves empty get blank parts.</summary>
		internal static GameObject Build(string path, JObject json)
		{
			var parts = new List<KeyValuePair<Component, JToken>>();
			var named = new Dictionary<string, GameObject>();
			var blank = new HashSet<GameObject>();
			GameObject root = Tree(json, Path.GetFileName(path), null, false, parts, named, blank);
			Func<string, Type, Object> previous = JsonUtility.names;
			JsonUtility.names = (name, type) =>
			{
				if (!named.TryGetValue(name, out GameObject go)) return null;
				if (!typeof(Component).IsAssignableFrom(type)) return go;
				Component c = go.GetComponent(type);
				if (c == null && !type.IsAbstract) parts.Add(new KeyValuePair<Component, JToken>(c = Preset(go.AddComponent(type)), null));
				return c;
			};
			try
			{
				for (int i = 0; i < parts.Count; i++)
				{
					if (parts[i].Value == null) continue;
					if (!(parts[i].Key is Transform t)) JsonUtility.FromJsonOverwrite(parts[i].Value.ToString(), parts[i].Key);
					else
					{
						if (parts[i].Value["m_LocalPosition"] is JToken at) t.localPosition = JsonUtility.FromJson<Vector3>(at.ToString());
						if (parts[i].Value["m_LocalRotation"] is JToken turn) t.localRotation = JsonUtility.FromJson<Quaternion>(turn.ToString());
						if (t is RectTransform r && parts[i].Value["m_SizeDelta"] is JToken size) r.sizeDelta = JsonUtility.FromJson<Vector2>(size.ToString());
					}
				}
			}
			finally { JsonUtility.names = previous; }
			foreach (var part in parts.ToArray()) if (blank.Contains(part.Key.gameObject)) Fill(part.Key, 0);
			return root;
		}

		static GameObject Tree(JObject json, string name, Transform parent, bool blankParts, List<KeyValuePair<Component, JToken>> parts, Dictionary<string, GameObject> named, HashSet<GameObject> blank)
		{
			GameObject go = GameObject.Asset(json.Value<string>("m_Name") ?? name);
			if (!named.ContainsKey(go.name)) named[go.name] = go;
			if (blankParts = json.Value<bool?>("m_BlankParts") ?? blankParts) blank.Add(go);
			go.tag = json.Value<string>("m_TagString") ?? go.tag;
			go.layer = json.Value<int?>("m_Layer") ?? 0;
			go.transform.SetParent(parent, false);
			go.activeSelfValue = json.Value<bool?>("m_IsActive") ?? true;
			foreach (JToken c in json["m_Components"] ?? new JArray())
			{
				Type type = Resources.ScriptType(c.Value<string>("m_Script"));
				if (type != null) parts.Add(new KeyValuePair<Component, JToken>(Preset(type == typeof(Transform) ? go.transform : go.AddComponent(type)), c));
			}
			foreach (JToken child in json["m_Children"] ?? new JArray())
			{
				JToken placed = child.Type == JTokenType.String ? JToken.Parse(Resources.Load<TextAsset>((string)child).text) : child;
				foreach (JObject o in placed is JArray many ? many.Children<JObject>().ToArray() : new[] { (JObject)placed })
					Tree(o, Path.GetFileName(child.Type == JTokenType.String ? (string)child : "GameObject"), go.transform, blankParts, parts, named, blank);
			}
			return go;
		}

		/// <summary>The host's part, as the editor does when a component is added: the component with its class's preset
		/// (Resources/Inspector/&lt;class&gt;.json) and blank parts for the references left empty.</summary>
		public static Component AddComponent(GameObject go, Type type)
		{
			Component c = Preset(go.GetComponent(type) ?? go.AddComponent(type));
			Fill(c, 0);
			return c;
		}

		static readonly Dictionary<Type, string> presets = new Dictionary<Type, string>();
		static Component Preset(Component c)
		{
			Type type = c.GetType();
			if (type.Assembly == typeof(Component).Assembly) return c;
			if (!presets.TryGetValue(type, out string values)) presets[type] = values = Resources.Load<TextAsset>("Inspector/" + type.Name)?.text;
			if (values != null) JsonUtility.FromJsonOverwrite(values, c);
			return c;
		}

		/// <summary>Blank parts, as missing art is blank: a child for each reference the component leaves empty, the engine's own part
		/// (a Text, an Image, a GameObject; one named a button is a Button; none for a field hidden from the inspector), or the game's panel or popup (with a CanvasGroup, inactive until shown).</summary>
		static void Fill(Component component, int depth)
		{
			GameObject go = component.gameObject;
			for (Type t = component.GetType(); t.Assembly != typeof(Component).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type part = f.FieldType;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(HideInInspector)) || f.GetValue(component) != null || part.IsAbstract) continue;
					bool engine = part.Assembly == typeof(Component).Assembly;
					if (part != typeof(GameObject) && !typeof(Component).IsAssignableFrom(part) || !engine && depth >= Depth) continue;
					GameObject child = go.transform.root.gameObject.isAsset ? GameObject.Asset(f.Name) : new GameObject(f.Name);
					child.AddComponent<RectTransform>();
					child.transform.SetParent(go.transform, false);
					if (!engine) { child.AddComponent<CanvasGroup>(); child.SetActive(false); }
					if (part == typeof(GameObject) && f.Name.EndsWith("Button")) child.AddComponent<UI.Button>();
					Component made = part == typeof(GameObject) ? null : child.GetComponent(part) ?? Preset(child.AddComponent(part));
					if (made != null && !engine) Fill(made, depth + 1);
					f.SetValue(component, part == typeof(GameObject) ? child : made);
				}
		}
	}
}
