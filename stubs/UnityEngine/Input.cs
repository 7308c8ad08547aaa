// Stand-in for UnityEngine.Input (Unity engine): no keyboard, mouse or touch here, so nothing is pressed.
namespace UnityEngine
{
	public static class Input
	{
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }

		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}
}
