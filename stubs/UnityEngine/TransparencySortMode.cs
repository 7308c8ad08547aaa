// Stand-in for UnityEngine.TransparencySortMode (Unity engine).
namespace UnityEngine
{
	public enum TransparencySortMode
	{
		Default,
		Perspective,
		Orthographic
	}
}
