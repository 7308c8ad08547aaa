// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): no on-screen keyboard here.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public static bool visible { get { return false; } }
	}
}
