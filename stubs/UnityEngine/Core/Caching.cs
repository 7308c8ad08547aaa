// Stand-in for UnityEngine.Caching (Unity engine): the asset-bundle cache, always ready and always empty.
namespace UnityEngine
{
	public static class Caching
	{
		public static bool ready { get { return true; } }

		public static bool IsVersionCached(string url, int version)
		{
			return false;
		}

		public static bool CleanCache()
		{
			return true;
		}
	}
}
