// Stand-in for UnityEngine.Debug (Unity engine): writes to standard error.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object Gate = new object();

		static void Write(string prefix, object message)
		{
			lock (Gate)
			{
				Console.Error.WriteLine(prefix + " " + (message == null ? "Null" : message.ToString()));
			}
		}

		public static void Log(object message) { Write("[Log]", message); }
		public static void LogWarning(object message) { Write("[Warning]", message); }
		public static void LogError(object message) { Write("[Error]", message); }
		public static void LogException(Exception exception) { Write("[Exception]", exception); }
	}
}
