// Stand-in for UnityEngine.Texture (Unity engine): an image asset of a given size, nothing drawn.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected internal set; }
		public int height { get; protected internal set; }
	}
}
