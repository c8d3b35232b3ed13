// Stand-in for Unity's Resources: reads src/Resources as copied to the output; missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static partial class Resources
	{
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };

		/// <summary>The Resources folder next to the running program (the game's build copies src/Resources there).</summary>
		public static string folder = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance.FullName, assetKey = path + "|";
			if (loaded.TryGetValue(key, out Object cached) && cached != null) return cached;
			// A prefab or a data asset is one asset whatever type it is asked for as (a GameObject or an Object, its class or an Object).
			if (loaded.TryGetValue(assetKey, out cached) && cached != null && systemTypeInstance.IsInstanceOfType(cached)) return cached;
			Object asset = Read(path, systemTypeInstance);
			if (asset != null) { asset.name = Path.GetFileName(path); loaded[key] = asset; }
			if (asset is GameObject || asset is ScriptableObject) loaded[assetKey] = asset;
			return asset;
		}

		static Object Read(string path, Type type)
		{
			string dir = Folder(Path.GetDirectoryName(path) ?? "");
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }).FirstOrDefault(f => textExtensions.Contains(Path.GetExtension(f).ToLowerInvariant())) : null;
			if (file != null)
			{
				if (type.IsAssignableFrom(typeof(TextAsset)) && (type != typeof(Object) || !file.EndsWith(".json")))
					return new TextAsset(File.ReadAllBytes(file));
				string json = File.ReadAllText(file);
				Type made = type;
				if (!typeof(ScriptableObject).IsAssignableFrom(type) && json.TrimStart().StartsWith("{"))
				{
					JObject asset = JObject.Parse(json);
					if (type.IsAssignableFrom(typeof(GameObject)) && (asset["m_Components"] ?? asset["m_Children"]) != null) return Prefabs.Build(path, asset);
					made = ScriptType(asset["m_Script"]?.ToString()) ?? typeof(TextAsset);
				}
				else if (typeof(ScriptableObject).IsAssignableFrom(type) && ScriptType(JObject.Parse(json)["m_Script"]?.ToString()) is Type script && type.IsAssignableFrom(script))
					made = script; // an asset of a subclass, as its file names it
				if (made == typeof(TextAsset)) return type.IsAssignableFrom(made) ? new TextAsset(json) : null;
				if (made.Assembly == typeof(Object).Assembly && !made.IsAbstract) return Blank(made); // a placeholder for art that is loaded without its type
				if (!typeof(ScriptableObject).IsAssignableFrom(made) || made.IsAbstract) return null;
				var so = (ScriptableObject)Activator.CreateInstance(made, true);
				so.name = Path.GetFileName(path); // a loaded asset has its name when it wakes
				Cloner.InitSerialized(so);
				JsonUtility.FromJsonOverwrite(json, so);
				so.Call("Awake");
				so.Call("OnEnable");
				return so;
			}
			if (type == typeof(Object) || type == typeof(GameObject)) return GameObject.Asset(Path.GetFileName(path));
			if (type.Assembly == typeof(Object).Assembly && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(TextAsset) && !type.IsAbstract)
				return Blank(type);
			return null;
		}

		static Object Blank(Type type)
		{
			try { return (Object)Activator.CreateInstance(type, true); }
			catch (MissingMethodException) { return (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
		}

		/// <summary>The folder under Resources, its names matched without case as Unity's lookup does.</summary>
		static string Folder(string relative)
		{
			string dir = folder;
			foreach (string part in relative.Split('/', '\\'))
				if (part.Length > 0)
					dir = (Directory.Exists(dir) ? Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase)) : null) ?? Path.Combine(dir, part);
			return dir;
		}

		/// <summary>The class that a JSON asset names in "m_Script", among the assemblies loaded beside the engine's.</summary>
		static readonly Dictionary<string, Type> scripts = new Dictionary<string, Type>();
		internal static Type ScriptType(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (scripts.TryGetValue(name, out Type found)) return found;
			AssemblyLoadContext context = AssemblyLoadContext.GetLoadContext(typeof(Object).Assembly);
			found = context.Assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
			if (found == null)
			{
				// the game's assemblies load as they are first used: those that the loaded ones reference are looked in too
				foreach (var reference in context.Assemblies.SelectMany(a => a.GetReferencedAssemblies()).ToArray())
					if (!context.Assemblies.Any(a => a.GetName().Name == reference.Name)) try { context.LoadFromAssemblyName(reference); } catch (System.IO.IOException) { }
				found = context.Assemblies.Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
			}
			if (found != null) scripts[name] = found;
			return found;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(folder, path);
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir).Select(f => Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/')).Distinct()
				.Select(p => Load(p, type)).Where(o => o != null).ToArray();
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var request = new ResourceRequest();
			request.onDone = () => request.asset = Load(path, type);
			FrameLoop.operations.Add(request);
			return request;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			IEnumerable<Object> all = GameObject.all.Cast<Object>().Concat(GameObject.all.SelectMany(g => g.components)).Concat(loaded.Values);
			return all.Where(o => o != null && type.IsInstanceOfType(o)).Distinct().ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
		public static void UnloadAsset(Object assetToUnload) { }
	}

	public partial class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
