// Stand-in only (what the Unity player does): runs coroutines and Invoke calls in simulated time; PlayerLoop calls its phases each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Scheduler
	{
		const double Epsilon = 1e-6;

		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly List<InvokeCall> invokes = new List<InvokeCall>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: no routine (" + owner.name + ")");
				return null;
			}
			if (owner.isDestroyed || !owner.gameObject.activeCached)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, methodName);
			running.Add(c);
			Step(c);
			return c;
		}

		// Runs the coroutine to its next wait; a yielded IEnumerator runs nested, and its end continues the parent at once.
		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				if (c.stack.Count == 0)
				{
					Finish(c);
					return;
				}
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.done)
				{
					return;
				}
				if (!more)
				{
					c.stack.Pop();
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator)
				{
					c.stack.Push((IEnumerator)yielded);
					continue;
				}
				Wait(c, yielded);
				return;
			}
		}

		static void Wait(Coroutine c, object yielded)
		{
			c.waitingFor = yielded;
			c.readyFrame = PlayerLoop.frame + 1;
			if (yielded is WaitForSeconds)
			{
				c.resumeTime = PlayerLoop.time + ((WaitForSeconds)yielded).seconds;
			}
			Coroutine inner = yielded as Coroutine;
			if (inner != null)
			{
				if (inner.done)
				{
					c.waitingFor = null;
				}
				else
				{
					inner.waiters.Add(c);
				}
			}
		}

		// A coroutine that waited for this one continues at once, as in Unity.
		static void Finish(Coroutine c)
		{
			c.done = true;
			foreach (Coroutine w in c.waiters.ToArray())
			{
				if (!w.done && w.waitingFor == c)
				{
					w.waitingFor = null;
					Step(w);
				}
			}
			c.waiters.Clear();
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.owner == (object)owner && !c.done && which(c))
				{
					c.done = true;
					foreach (Coroutine w in c.waiters)
					{
						if (w.waitingFor == c)
						{
							w.waitingFor = null;
							w.readyFrame = PlayerLoop.frame;
						}
					}
					c.waiters.Clear();
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			Stop(owner, c => true);
		}

		static bool Ready(Coroutine c)
		{
			object w = c.waitingFor;
			if (c.done || PlayerLoop.frame < c.readyFrame || w is WaitForEndOfFrame || w is WaitForFixedUpdate || w is Coroutine)
			{
				return false;
			}
			if (w is WaitForSeconds)
			{
				return PlayerLoop.time + Epsilon >= c.resumeTime;
			}
			if (w is WWW)
			{
				return ((WWW)w).isDone;
			}
			if (w is AsyncOperation)
			{
				return ((AsyncOperation)w).isDone;
			}
			return true;
		}

		static void Resume(Coroutine c)
		{
			c.waitingFor = null;
			Step(c);
		}

		internal static void ResumeAfterFixedUpdate()
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (!c.done && c.waitingFor is WaitForFixedUpdate && PlayerLoop.frame >= c.readyFrame)
				{
					Resume(c);
				}
			}
		}

		internal static void ResumeAfterUpdate()
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (Ready(c))
				{
					Resume(c);
				}
			}
		}

		internal static void ResumeAtEndOfFrame()
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (!c.done && c.waitingFor is WaitForEndOfFrame)
				{
					Resume(c);
				}
			}
			running.RemoveAll(c => c.done);
		}

		internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
		{
			invokes.Add(new InvokeCall { target = target, method = method, due = PlayerLoop.time + delay, repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour target, string method)
		{
			foreach (InvokeCall i in invokes)
			{
				if (i.target == (object)target && (method == null || i.method == method))
				{
					i.cancelled = true;
				}
			}
			invokes.RemoveAll(i => i.cancelled);
		}

		// Due Invoke/InvokeRepeating calls, each at most once a frame.
		internal static void RunInvokes()
		{
			foreach (InvokeCall i in invokes.ToArray())
			{
				if (i.cancelled || i.target.isDestroyed || PlayerLoop.time + Epsilon < i.due)
				{
					i.cancelled |= i.target.isDestroyed;
					continue;
				}
				if (i.repeat < 0f)
				{
					i.cancelled = true;
				}
				else
				{
					i.due += i.repeat;
				}
				if (!ScriptMethods.CallMessage(i.target, i.method, null))
				{
					Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
				}
			}
			invokes.RemoveAll(i => i.cancelled);
		}

		internal static void Clear()
		{
			running.Clear();
			invokes.Clear();
		}
	}
}
