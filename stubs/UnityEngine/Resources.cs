// Stands in for UnityEngine.Resources and TextAsset: views (.prefab), ScriptableObject data (.json) and text read from Assets/Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] _bytes;
		public string text { get { return Encoding.UTF8.GetString(_bytes); } }
	}

	public static class Resources
	{
		static Dictionary<string, Object> _cache = new Dictionary<string, Object>();
		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Assets", "Resources"); } }

		internal static void Clear() { _cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			foreach (string ext in Assets.Extensions(type))
			{
				string file = Assets.FindFile(Root, path + ext);
				if (file == null) continue;
				string key = file + "|" + (ext == ".json" ? type.FullName : "");
				Object o;
				if (!_cache.TryGetValue(key, out o))
					_cache[key] = o = Assets.Read(ext, () => File.ReadAllBytes(file), Path.GetFileName(path), type, file);
				return Assets.As(o, type);
			}
			// When no file matches, this stub gives a blank object named after the path for art
			// types such as textures or sounds, but Unity's Resources.Load returns null for any
			// asset it can't find. Views, text, components and the game's ScriptableObjects still
			// give null here.
			return Assets.Placeholder(path, type, _cache);
		}
	}
}

namespace UnityEngine.StandIn
{
	// Reading assets from their files (Resources and asset bundles share it).
	internal static class Assets
	{
		static readonly string[] Text = { ".txt", ".bytes", ".csv", ".json", ".xml" };

		internal static string[] Extensions(Type type)
		{
			if (typeof(GameObject) == type || typeof(Component).IsAssignableFrom(type)) return new[] { ".prefab" };
			if (type == typeof(TextAsset)) return Text;
			if (typeof(ScriptableObject).IsAssignableFrom(type)) return new[] { ".json" };
			if (type == typeof(Object)) return new[] { ".prefab", ".json", ".txt", ".bytes", ".csv" };
			return new string[0];
		}

		// The file at that relative path, its names matched without regard to case as Unity's Resources do.
		internal static string FindFile(string root, string rel)
		{
			string p = Path.Combine(root, rel);
			if (File.Exists(p)) return p;
			string dir = root;
			string[] parts = rel.Split('/');
			for (int i = 0; i < parts.Length; i++)
			{
				if (!Directory.Exists(dir)) return null;
				string next = null;
				foreach (string e in Directory.EnumerateFileSystemEntries(dir))
					if (string.Equals(Path.GetFileName(e), parts[i], StringComparison.OrdinalIgnoreCase)) { next = e; break; }
				if (next == null) return null;
				dir = next;
			}
			return File.Exists(dir) ? dir : null;
		}

		internal static Object Read(string ext, Func<byte[]> bytes, string name, Type type, string where)
		{
			Object o;
			if (ext == ".prefab") o = Views.Parse(Encoding.UTF8.GetString(bytes()), where)[0];
			else if (ext == ".json" && type != typeof(TextAsset)) o = Json.Load(Encoding.UTF8.GetString(bytes()), type, where);
			else o = new TextAsset { _bytes = bytes() };
			if (o != null && !(o is GameObject)) o._name = name;
			return o;
		}

		internal static Object As(Object o, Type type)
		{
			if (o is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)o).GetComponent(type);
			return type.IsInstanceOfType(o) ? o : null;
		}

		// Missing art (textures, sounds, materials, fonts ...) is a blank placeholder named after the path.
		internal static Object Placeholder(string path, Type type, Dictionary<string, Object> cache)
		{
			if (type.IsAbstract || type == typeof(Object) || type == typeof(GameObject) || type == typeof(TextAsset)
				|| typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type) && !Serializer.Engine(type)) return null;
			string key = path + "|" + type.FullName;
			Object o;
			if (!cache.TryGetValue(key, out o))
			{
				cache[key] = o = (Object)Serializer.New(type);
				o._name = Path.GetFileName(path);
			}
			return o;
		}
	}
}
