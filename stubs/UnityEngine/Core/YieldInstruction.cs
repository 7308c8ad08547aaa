// Stand-in for UnityEngine.YieldInstruction (Unity engine): the base of what a coroutine may yield to wait.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
