// Stand-in for UnityEngine.Resources (Unity engine): loads from the folder Resources beside the running assembly
// (src/Resources, copied to the output). path.txt/.bytes/.xml/.json/.csv -> TextAsset; path.png/.jpg -> Texture2D;
// path.prefab -> a prefab (see PrefabLoader). With no file: a prefab whose last path segment names a component class
// ("DialogPrefabs/MenuDialog" -> MenuDialog); a blank placeholder for a missing AudioClip or Texture2D (also for an
// untyped load from an ...Audio/ folder); else null. Paths match case-insensitively; each asset loads once.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".bytes", ".xml", ".json", ".csv" };
		static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

		static Dictionary<string, List<string>> index;   // lower-case path without extension -> files
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type type)
		{
			Object asset = Find(path, type);
			if (asset == null)
			{
				// This stub logs a warning for a missing asset; Unity returns null without one.
				Debug.LogWarning("Resources.Load: no " + type.Name + " at '" + path + "'");
			}
			return asset;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			// The request is already done on return here, while Unity's finishes on a later frame.
			return new ResourceRequest { loaded = Load(path, typeof(Object)), done = true };
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return new ResourceRequest { loaded = Load(path, typeof(T)), done = true };
		}

		static Object Find(string path, Type type)
		{
			bool any = type == typeof(Object);
			bool prefab = any || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
			string name = path.Substring(path.LastIndexOf('/') + 1);
			string file;
			Object asset = null;
			if (prefab && (file = FileFor(path, ".prefab")) != null)
			{
				asset = PrefabLoader.Load(path, file);
			}
			else if ((any || type == typeof(TextAsset)) && (file = FileFor(path, TextExtensions)) != null)
			{
				asset = Cached(file, () => new TextAsset(name, File.ReadAllBytes(file)));
			}
			else if ((any || type.IsAssignableFrom(typeof(Texture2D))) && (file = FileFor(path, ImageExtensions)) != null)
			{
				asset = Cached(file, () => LoadTexture(name, File.ReadAllBytes(file)));
			}
			else if (prefab && PrefabLoader.ComponentClass(name) != null)
			{
				// Unity has no such fallback: with no prefab file it returns null.
				asset = PrefabLoader.Load(path, null);
			}
			else if (type == typeof(AudioClip) || (any && path.Contains("/") && path.Substring(0, path.LastIndexOf('/')).EndsWith("Audio", StringComparison.OrdinalIgnoreCase)))
			{
				// Unity returns null for a missing clip, while this stub returns one nameable clip
				// per lower-cased path.
				asset = Cached("AudioClip:" + path.ToLowerInvariant(), () => new AudioClip { name = name });
			}
			else if (!any && type.IsAssignableFrom(typeof(Texture2D)))
			{
				asset = Cached("Texture2D:" + path.ToLowerInvariant(), () => LoadTexture(name, null));
			}
			if (asset is GameObject && typeof(Component).IsAssignableFrom(type))
			{
				return ((GameObject)asset).GetComponent(type);
			}
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		static Texture2D LoadTexture(string name, byte[] data)
		{
			Texture2D texture = new Texture2D(2, 2);
			texture.name = name;
			if (data != null)
			{
				texture.LoadImage(data);
			}
			return texture;
		}

		static Object Cached(string key, Func<Object> load)
		{
			Object asset;
			if (!cache.TryGetValue(key, out asset))
			{
				cache[key] = asset = load();
			}
			return asset;
		}

		static string FileFor(string path, params string[] extensions)
		{
			if (index == null)
			{
				index = new Dictionary<string, List<string>>();
				string root = Path.Combine(AppContext.BaseDirectory, "Resources");
				if (Directory.Exists(root))
				{
					foreach (string f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
					{
						string rel = Path.GetRelativePath(root, f).Replace('\\', '/');
						string key = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
						if (!index.ContainsKey(key))
						{
							index[key] = new List<string>();
						}
						index[key].Add(f);
					}
				}
			}
			List<string> files;
			if (index.TryGetValue(path.Replace('\\', '/').ToLowerInvariant(), out files))
			{
				foreach (string f in files)
				{
					if (Array.IndexOf(extensions, Path.GetExtension(f).ToLowerInvariant()) >= 0)
					{
						return f;
					}
				}
			}
			return null;
		}

		internal static void ClearCache()
		{
			index = null;
			cache.Clear();
			PrefabLoader.Clear();
		}
	}
}
