// Stand-in for UnityEngine.AsyncOperation (Unity engine): something loading; a coroutine yielding it waits until isDone.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;

		public bool isDone { get { return done; } }

		public float progress { get { return done ? 1f : 0f; } }
	}
}
