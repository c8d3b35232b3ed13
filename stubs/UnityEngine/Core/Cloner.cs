// Stand-in for Unity's Instantiate: copies a GameObject hierarchy with its components' serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly object Skip = new object();

		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			var map = new Dictionary<Object, Object>();
			if (source == null)
			{
				var copy = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = copy;
				CopyFields(original, copy, map, 0);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so) { so.Call("Awake"); so.Call("OnEnable"); }
				return copy;
			}
			GameObject root = CopyTree(source, map);
			root.name = source.name + "(Clone)";
			foreach (var pair in map) if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
			if (parent != null) root.transform.SetParent(parent, position.HasValue || worldPositionStays);
			if (position.HasValue) root.transform.position = position.Value;
			if (rotation.HasValue) root.transform.rotation = rotation.Value;
			FrameLoop.depth++;
			try { foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>()) mb.Awaken(); }
			finally { FrameLoop.depth--; }
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
			go.activeSelfValue = source.activeSelfValue;
			map[source] = go;
			foreach (Component c in source.components)
			{
				if (c.destroyed) continue;
				Component copy = c is Transform && c.GetType() == typeof(Transform) ? go.transform : go.AddComponentRaw(c.GetType());
				if (copy is Transform t) t.CopyLocals((Transform)c);
				if (c is Behaviour b) ((Behaviour)copy).enabledRaw = b.enabled;
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
			{
				Transform copy = CopyTree(child.gameObject, map).transform;
				copy.parentValue = go.transform;
				go.transform.children.Add(copy);
			}
			return go;
		}

		/// <summary>Unity's serialization defaults for a new script object: serialized arrays and lists empty, strings "", serializable classes made.</summary>
		internal static void InitSerialized(object obj, int depth = 0)
		{
			for (Type t = obj.GetType(); !Stops(t) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && !f.IsDefined(typeof(SerializeField), true) || f.GetValue(obj) != null) continue;
					Type ft = f.FieldType;
					if (ft == typeof(string)) f.SetValue(obj, "");
					else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(obj, Activator.CreateInstance(ft));
					else if (depth < 7 && ft.IsClass && !ft.IsAbstract && (ft.IsDefined(typeof(SerializableAttribute), false) || ft.Assembly == typeof(Object).Assembly) && !typeof(Delegate).IsAssignableFrom(ft) && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						object made = Activator.CreateInstance(ft);
						InitSerialized(made, depth + 1);
						f.SetValue(obj, made);
					}
				}
		}

		static bool Stops(Type t)
		{
			return t == null || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Transform)
				|| t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);
		}

		/// <summary>Copies the fields Unity serializes (all fields of the engine's own components); object references inside the copy are remapped.</summary>
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			(src as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			for (Type t = src.GetType(); !Stops(t); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly && src is Object;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					object v = Copy(f.GetValue(src), map, depth, engine);
					if (v != Skip) f.SetValue(dst, v);
				}
			}
			(dst as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		/// <summary>The copy of a field's value: Unity's serialised kinds are copied deep; other values of the engine's own fields are kept
		/// (dictionaries copied); other values of a script's fields are not serialised (Skip: the copy keeps its own).</summary>
		static object Copy(object v, Dictionary<Object, Object> map, int depth, bool engine = false)
		{
			// A null string or serializable class value stays null in the copy, whereas Unity's
			// deserializer would give the clone "" or a new empty instance.
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type type = v.GetType();
			bool system = (type.Namespace ?? "").StartsWith("System");
			// a script's own serializable struct is copied field by field, so that its references inside the copy are remapped too
			if (v is string || type.IsValueType && (system || type.IsPrimitive || type.IsEnum || type.Assembly == typeof(Object).Assembly || !type.IsDefined(typeof(SerializableAttribute), false))) return v;
			if (v is Delegate || depth > 10) return engine ? v : Skip;
			// Nested arrays and Lists, where an element is itself an array or List, are copied
			// too, though Unity does not serialize these.
			if (v is Array a)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { object e = Copy(a.GetValue(i), map, depth + 1, engine); if (e == Skip) return Skip; copy.SetValue(e, i); }
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)v) { object e = Copy(item, map, depth + 1, engine); if (e == Skip) return Skip; copy.Add(e); }
				return copy;
			}
			if (v is IDictionary d && engine && system)
			{
				var copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry e in d) copy[Copy(e.Key, map, depth + 1, true)] = Copy(e.Value, map, depth + 1, true);
				return copy;
			}
			if (system || !type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(Object).Assembly) return engine ? v : Skip;
			object fresh;
			// The copy takes the value's runtime type; Unity, without [SerializeReference],
			// rebuilds a field as its declared type, so a subclass instance would not survive.
			try { fresh = Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { fresh = RuntimeHelpers.GetUninitializedObject(type); }
			CopyFields(v, fresh, map, depth + 1);
			return fresh;
		}
	}
}
