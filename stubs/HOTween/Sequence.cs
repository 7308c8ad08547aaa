// Stand-in for Holoville.HOTween.Sequence (HOTween): runs tweens and callbacks on a timeline, in loops if asked.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class Sequence : ABSTween
	{
		// Each part: a tween or a callback at its time; done once it has finished (or fired) in the current loop.
		readonly List<(float time, ABSTween tween, TweenDelegate.TweenCallback callback)> items = new List<(float, ABSTween, TweenDelegate.TweenCallback)>();
		readonly List<bool> done = new List<bool>();
		int currentLoop;

		public Sequence() : this(null)
		{
		}

		// Sequences are made paused: Play starts them.
		public Sequence(SequenceParms p_parms)
		{
			loops = p_parms == null || p_parms.loops == 0 ? 1 : p_parms.loops;
			isPaused = true;
			HOTween.Add(this);
		}

		public float Append(IHOTweenComponent p_twMember)
		{
			return Insert(duration, p_twMember);
		}

		public float AppendInterval(float p_duration)
		{
			duration += Math.Max(0, p_duration);
			return duration;
		}

		public float AppendCallback(TweenDelegate.TweenCallback p_callback)
		{
			return InsertCallback(duration, p_callback);
		}

		public float Insert(float p_time, IHOTweenComponent p_twMember)
		{
			ABSTween tween = (ABSTween)p_twMember;
			HOTween.Remove(tween);
			tween.owner = this;
			tween.isPaused = false;
			Tweener tweener = tween as Tweener;
			if (tweener != null)
			{
				tweener.ResolveDuration();
			}
			Add(p_time, tween, null);
			duration = Math.Max(duration, p_time + tween.fullDuration);
			return duration;
		}

		public float InsertCallback(float p_time, TweenDelegate.TweenCallback p_callback)
		{
			Add(p_time, null, p_callback);
			duration = Math.Max(duration, p_time);
			return duration;
		}

		// Parts stay in time order; parts at the same time keep the order they were added in.
		void Add(float p_time, ABSTween p_tween, TweenDelegate.TweenCallback p_callback)
		{
			int index = items.FindIndex(item => item.time > p_time);
			if (index < 0)
			{
				index = items.Count;
			}
			items.Insert(index, (p_time, p_tween, p_callback));
			done.Insert(index, false);
		}

		internal override void Goto(float p_time)
		{
			if (isKilled || completed)
			{
				return;
			}
			elapsed = p_time;
			bool isDone = p_time >= fullDuration;
			int loop = 0;
			float position = duration;
			if (isDone)
			{
				loop = loops - 1;
			}
			else if (duration > 0 && !float.IsInfinity(duration))
			{
				loop = (int)Math.Floor(p_time / duration);
				position = p_time - loop * duration;
			}
			else if (float.IsInfinity(duration))
			{
				position = p_time;
			}
			while (currentLoop < loop)
			{
				Advance(duration);
				if (isKilled)
				{
					return;
				}
				RewindParts();
				currentLoop++;
			}
			Advance(position);
			if (isDone && !isKilled)
			{
				Completed();
			}
		}

		// Runs the parts up to the given time of the current loop.
		void Advance(float p_position)
		{
			for (int i = 0; i < items.Count && items[i].time <= p_position && !isKilled; i++)
			{
				if (done[i])
				{
					continue;
				}
				var item = items[i];
				if (item.callback != null)
				{
					done[i] = true;
					Call(() => item.callback());
				}
				else if (item.tween.isKilled || item.tween.IsTargetDestroyed())
				{
					done[i] = true;
					item.tween.isKilled = true;
				}
				else
				{
					item.tween.Goto(p_position - item.time);
					done[i] = item.tween.completed;
				}
			}
		}

		internal override void Rewind()
		{
			completed = false;
			elapsed = 0;
			currentLoop = 0;
			RewindParts();
		}

		// Back to the start of a loop: the parts go back to their start values, latest first.
		void RewindParts()
		{
			for (int i = items.Count - 1; i >= 0; i--)
			{
				done[i] = false;
				if (items[i].tween != null)
				{
					items[i].tween.Rewind();
				}
			}
		}

		internal override bool IsTargetDestroyed()
		{
			return false;
		}

		// The tweeners in this sequence (and in its nested sequences) that move the given target.
		internal void CollectTweeners(object p_target, List<Tweener> p_into)
		{
			foreach (var item in items)
			{
				Tweener tweener = item.tween as Tweener;
				if (tweener != null && !tweener.isKilled && ReferenceEquals(tweener.target, p_target))
				{
					p_into.Add(tweener);
				}
				else if (item.tween is Sequence)
				{
					((Sequence)item.tween).CollectTweeners(p_target, p_into);
				}
			}
		}
	}
}
