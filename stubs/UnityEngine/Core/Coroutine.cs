// Stand-in for UnityEngine.Coroutine (Unity engine): a running coroutine; another coroutine yielding it waits for its end.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal readonly string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
		internal object waitingFor;    // what it last yielded
		internal int readyFrame;       // it resumes no earlier than this frame
		internal double resumeTime;    // WaitForSeconds: no earlier than this time
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.routine = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}
	}
}
