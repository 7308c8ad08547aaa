// Stand-in for UnityEngine.AndroidJavaClass (Unity engine): no Android here; calls are logged and do nothing.
using System;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		readonly string className;

		public AndroidJavaClass(string className)
		{
			this.className = className;
		}

		public void CallStatic(string methodName, params object[] args)
		{
			Debug.Log("AndroidJavaClass " + className + "." + methodName + ": no Android here, not called");
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			CallStatic(methodName, args);
			return default(T);
		}

		public void Dispose()
		{
		}
	}
}
