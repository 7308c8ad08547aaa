// Stand-in for UnityEngine.ResourceRequest (Unity engine): Resources.LoadAsync's answer; loaded at once.
namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object loaded;

		public Object asset { get { return loaded; } }
	}
}
