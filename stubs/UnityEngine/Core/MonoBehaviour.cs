// Stand-in for UnityEngine.MonoBehaviour (Unity engine): the base of game scripts: coroutines and Invoke in simulated time.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Scheduler.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = ScriptMethods.CallCoroutineMethod(this, methodName, value);
			return routine == null ? null : Scheduler.Start(this, routine, methodName);
		}

		// Stops the coroutines of this behaviour started by that method name.
		public void StopCoroutine(string methodName)
		{
			Scheduler.Stop(this, c => c.methodName == methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			Scheduler.Stop(this, c => c.routine == routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			Scheduler.Stop(this, c => c == routine);
		}

		public void Invoke(string methodName, float time)
		{
			Scheduler.AddInvoke(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Scheduler.AddInvoke(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Scheduler.CancelInvokes(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Scheduler.CancelInvokes(this, methodName);
		}
	}
}
