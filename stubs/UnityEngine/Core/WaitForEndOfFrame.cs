// Stand-in for UnityEngine.WaitForEndOfFrame (Unity engine): a coroutine resumes at the end of this frame.
namespace UnityEngine
{
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}
}
