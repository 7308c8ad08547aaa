// Stand-in for UnityEngine.TextureFormat (Unity engine): pixel formats (values as Unity's).
namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB4444 = 2,
		RGBA32 = 4,
		ARGB32 = 5
	}
}
