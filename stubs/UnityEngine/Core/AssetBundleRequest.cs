// Stand-in for UnityEngine.AssetBundleRequest (Unity engine): AssetBundle.LoadAssetAsync's answer; done at once.
namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		internal Object loaded;

		public Object asset { get { return loaded; } }
	}
}
