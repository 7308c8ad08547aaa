// Stand-in for UnityEngine.DeviceType (Unity engine).
namespace UnityEngine
{
	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}
}
