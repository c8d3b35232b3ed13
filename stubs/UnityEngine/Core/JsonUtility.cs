// Stand-in for Unity's JsonUtility, on Newtonsoft.Json with Unity's rules: public and [SerializeField] fields, no properties, no dictionaries, no generic types but List<T>; object references by Resources path (or by name inside the asset being built).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static partial class JsonUtility
	{
		class UnityRules : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var members = new List<MemberInfo>();
				for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && (Serializable(f.FieldType) || Reference(f.FieldType)))
							members.Add(f);
				return members;
			}
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				Type type = ((FieldInfo)member).FieldType;
				if (Reference(type))
				{
					p.ShouldSerialize = o => false;
					if (typeof(Object).IsAssignableFrom(type)) p.Converter = AssetPath.Instance; else p.ItemConverter = AssetPath.Instance;
				}
				return p;
			}
			// a Unity object is read by its fields, also one that is enumerable (Transform, Animation)
			protected override JsonContract CreateContract(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType) ? CreateObjectContract(objectType) : base.CreateContract(objectType);
			}
			protected override JsonObjectContract CreateObjectContract(Type objectType)
			{
				JsonObjectContract c = base.CreateObjectContract(objectType);
				if (c.DefaultCreator == null && !objectType.IsAbstract) c.DefaultCreator = () => objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(objectType, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType); // as Unity, a class with no parameterless constructor is made without one
				if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
				{
					c.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
					c.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
				}
				return c;
			}
			static bool Reference(Type t)
			{
				if (t.IsArray) t = t.GetElementType();
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
				return typeof(Object).IsAssignableFrom(t);
			}
			static bool Serializable(Type t)
			{
				if (t.IsArray) return Serializable(t.GetElementType());
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
				if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
				if (t.IsGenericType) return false; // Unity's serialiser of this game's time takes no generic field types but List<T>
				if (typeof(Object).IsAssignableFrom(t) || typeof(IDictionary).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
				return t.IsDefined(typeof(SerializableAttribute), false);
			}
		}

		/// <summary>An object reference in a JSON asset is the Resources path of what it names (Unity's asset files name it by GUID); a component is the one on the prefab at that path. ToJson leaves references out.</summary>
		class AssetPath : JsonConverter
		{
			public static readonly AssetPath Instance = new AssetPath();
			public override bool CanConvert(Type objectType) { return typeof(Object).IsAssignableFrom(objectType); }
			public override bool CanWrite { get { return false; } }
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				if (reader.TokenType != JsonToken.String) { reader.Skip(); return existingValue; }
				string path = (string)reader.Value;
				Object named = names?.Invoke(path, objectType);
				if ((object)named != null) return named;
				if (!typeof(Component).IsAssignableFrom(objectType)) return Resources.Load(path, objectType);
				GameObject prefab = Resources.Load<GameObject>(path);
				return prefab != null ? prefab.GetComponent(objectType) : null;
			}
		}

		/// <summary>While an asset is built: the object of the asset that a reference names, if any.</summary>
		internal static Func<string, Type, Object> names;

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			ContractResolver = new UnityRules(),
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		};

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			return obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
		}
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			return JsonConvert.DeserializeObject(json, type, settings);
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (!string.IsNullOrEmpty(json)) JsonConvert.PopulateObject(json, objectToOverwrite, settings);
		}
	}
}
