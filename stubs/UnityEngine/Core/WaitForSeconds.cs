// Stand-in for UnityEngine.WaitForSeconds (Unity engine): a coroutine waits that many simulated seconds.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
