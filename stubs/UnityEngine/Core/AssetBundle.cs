// Stand-in for UnityEngine.AssetBundle (Unity engine). No bundles exist here (WWW.assetBundle is always null),
// so a bundle holds nothing: every asset is missing.
namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public Object mainAsset { get { return null; } }

		public bool Contains(string name)
		{
			return false;
		}

		public Object LoadAsset(string name)
		{
			return null;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return null;
		}

		public AssetBundleRequest LoadAssetAsync(string name)
		{
			return new AssetBundleRequest { done = true };
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
