// Stand-in for UnityEngine.Caching (Unity engine): the asset-bundle cache, always ready. WWW.LoadFromCacheOrDownload
// keeps each bundle it downloaded in a folder under persistentDataPath, by its URL and version, and reads it from there.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class Caching
	{
		public static bool ready { get { return true; } }

		static string Folder { get { return Path.Combine(Application.persistentDataPath, "UnityCache"); } }

		internal static string PathOf(string url, int version)
		{
			return Path.Combine(Folder, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))) + "_" + version);
		}

		public static bool IsVersionCached(string url, int version)
		{
			return File.Exists(PathOf(url, version));
		}

		public static bool CleanCache()
		{
			if (Directory.Exists(Folder))
			{
				Directory.Delete(Folder, true);
			}
			return true;
		}
	}
}
