// Stand-in for Holoville.HOTween.Core.ABSTween (HOTween): the timeline Tweener and Sequence share (play state, loops, completion, kill).
using System;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	public abstract class ABSTween : IHOTweenComponent
	{
		internal float duration;
		internal int loops = 1;
		internal float elapsed;
		internal bool isPaused;
		internal bool isKilled;
		internal bool completed;
		internal Sequence owner;

		public bool isComplete { get { return completed; } }

		// The length of the whole tween, delay and loops included (infinite for endless loops).
		internal virtual float fullDuration
		{
			get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
		}

		public void Play()
		{
			isPaused = false;
		}

		public void Pause()
		{
			isPaused = true;
		}

		// Stops where it is, without completing.
		public void Kill()
		{
			if (!isKilled)
			{
				isKilled = true;
				HOTween.Remove(this);
			}
		}

		// Jumps to the end and completes; endless tweens can't be completed.
		public void Complete()
		{
			if (!isKilled && !completed && !float.IsInfinity(fullDuration))
			{
				Goto(fullDuration);
			}
		}

		// Moves to the given time since the start (delay included), firing what lies on the way.
		internal abstract void Goto(float p_time);

		// Puts what the tween moved back to its start, ready for a sequence's next loop.
		internal abstract void Rewind();

		// Whether the tween works on a destroyed engine object, which kills it quietly.
		internal abstract bool IsTargetDestroyed();

		// Runs a game callback; as in Unity, an error in it is logged and the tweens go on.
		internal static void Call(Action p_callback)
		{
			try
			{
				p_callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal void Completed()
		{
			completed = true;
			if (owner == null)
			{
				HOTween.Remove(this);
			}
		}
	}
}
