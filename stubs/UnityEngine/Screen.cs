// Stand-in for UnityEngine.Screen (Unity engine): a 1024x768 screen (the game's 4:3 layout).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}
}
