// Stand-in only: a pending Invoke or InvokeRepeating call (see Scheduler).
namespace UnityEngine
{
	internal sealed class InvokeCall
	{
		internal MonoBehaviour target;
		internal string method;
		internal double due;
		internal float repeat;    // < 0: once
		internal bool cancelled;
	}
}
