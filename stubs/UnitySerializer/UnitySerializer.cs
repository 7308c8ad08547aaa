// Stand-in for Serialization.UnitySerializer (whydoidoit's UnitySerializer, with the game's local additions): JSON and save files through Newtonsoft.Json; relative paths are under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Serialization
{
	public static class UnitySerializer
	{
		private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
		{
			TypeNameHandling = TypeNameHandling.Auto,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
			ContractResolver = new WritablePropertiesResolver()
		};

		/// <summary>Log which save file each load read.</summary>
		public static bool Verbose { get; set; }

		/// <summary>Public fields and properties (setters of any access); type names only where the declared type differs.</summary>
		public static string JSONSerialize(object obj)
		{
			return JsonConvert.SerializeObject(obj, settings);
		}

		public static T JSONDeserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, settings);
		}

		/// <summary>Writes a temporary file and then replaces the save, so a failed write leaves the old save.</summary>
		public static void SerializeToFile(object obj, string path)
		{
			string file = FullPath(path);
			string directory = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(directory))
			{
				Directory.CreateDirectory(directory);
			}
			string temporary = file + ".tmp";
			File.WriteAllText(temporary, JSONSerialize(obj));
			File.Move(temporary, file, true);
		}

		/// <summary>Default (null) if the file is missing or unreadable.</summary>
		public static T DeserializeFromFile<T>(string path)
		{
			string file = FullPath(path);
			if (!File.Exists(file))
			{
				Debug.Log("UnitySerializer: no file " + file);
				return default(T);
			}
			try
			{
				T value = JSONDeserialize<T>(File.ReadAllText(file));
				if (Verbose)
				{
					Debug.Log("UnitySerializer: read " + file);
				}
				return value;
			}
			catch (Exception e)
			{
				Debug.LogError("UnitySerializer: could not read " + file + ": " + e.Message);
				return default(T);
			}
		}

		/// <summary>The newest (by write time) of the files that reads; default (null) if none exists; throws if some exist but none reads, so the caller can turn to a backup.</summary>
		public static T DeserializeFromFiles<T>(List<string> paths)
		{
			var files = paths.Select(FullPath).Where(File.Exists).OrderByDescending(File.GetLastWriteTimeUtc).ToList();
			foreach (string file in files)
			{
				try
				{
					T value = JSONDeserialize<T>(File.ReadAllText(file));
					if (value != null)
					{
						if (Verbose)
						{
							Debug.Log("UnitySerializer: read " + file);
						}
						return value;
					}
					Debug.LogError("UnitySerializer: " + file + " holds nothing");
				}
				catch (Exception e)
				{
					Debug.LogError("UnitySerializer: could not read " + file + ": " + e.Message);
				}
			}
			if (files.Count > 0)
			{
				throw new IOException("None of the saves could be read: " + string.Join(", ", files.ToArray()));
			}
			if (Verbose)
			{
				Debug.Log("UnitySerializer: no save yet");
			}
			return default(T);
		}

		public static void CopySerializedFile(string from, string to)
		{
			File.Copy(FullPath(from), FullPath(to), true);
		}

		private static string FullPath(string path)
		{
			return Path.Combine(Application.persistentDataPath, path);
		}
	}
}
