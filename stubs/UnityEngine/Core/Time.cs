// Stand-in for UnityEngine.Time (Unity engine): simulated time; each frame lasts 1/Application.targetFrameRate
// seconds (1/60 when unset), whatever the wall clock says. FixedUpdate runs once a frame, so its step is the frame's.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)PlayerLoop.time; } }
		public static float deltaTime { get { return PlayerLoop.deltaTime; } }
		public static float fixedTime { get { return (float)PlayerLoop.time; } }
		public static float fixedDeltaTime { get { return PlayerLoop.deltaTime; } }
		public static int frameCount { get { return PlayerLoop.frame; } }
		public static float realtimeSinceStartup { get { return (float)PlayerLoop.time; } }
		public static float timeSinceLevelLoad { get { return (float)(PlayerLoop.time - PlayerLoop.levelLoadTime); } }
	}
}
