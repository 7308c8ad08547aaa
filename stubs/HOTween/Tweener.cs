// Stand-in for Holoville.HOTween.Tweener (HOTween): moves its target's members over simulated time.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;

namespace Holoville.HOTween
{
	public class Tweener : ABSTween
	{
		internal readonly object target;
		internal readonly List<ABSTweenPlugin> plugins = new List<ABSTweenPlugin>();
		readonly float delay;
		readonly bool speedBased;
		readonly float speed;
		readonly TweenDelegate.TweenCallback onStart;
		readonly TweenDelegate.TweenCallback onComplete;
		readonly TweenDelegate.TweenCallbackWParms onCompleteWParms;
		readonly object[] onCompleteParms;
		bool durationResolved;
		bool started;

		public LoopType loopType { get; set; }

		/// <summary>
		/// Always false in this stub, which makes no From tweens; in HOTween, tweens made with
		/// HOTween.From report true.
		/// </summary>
		public bool isFrom { get { return false; } }

		public float easeOvershootOrAmplitude { get; set; }

		public float easePeriod { get; set; }

		internal Tweener(object p_target, float p_duration, TweenParms p_parms)
		{
			target = p_target;
			onStart = p_parms.onStart;
			onComplete = p_parms.onComplete;
			onCompleteWParms = p_parms.onCompleteWParms;
			onCompleteParms = p_parms.onCompleteParms;
			delay = Math.Max(0, p_parms.delay);
			loops = p_parms.loops == 0 ? 1 : p_parms.loops;
			loopType = p_parms.loopType;
			speedBased = p_parms.speedBased;
			speed = p_duration;
			duration = speedBased ? 0 : Math.Max(0, p_duration);
			easeOvershootOrAmplitude = 1.70158f;
			TweenDelegate.EaseFunc ease = p_parms.easeCurve != null ? Easing.Get(p_parms.easeCurve) : Easing.Get(p_parms.easeType);
			foreach (KeyValuePair<string, ABSTweenPlugin> prop in p_parms.CreatePlugins())
			{
				if (prop.Value.Init(this, p_target, prop.Key, ease))
				{
					plugins.Add(prop.Value);
				}
			}
		}

		internal override float fullDuration
		{
			get { return delay + base.fullDuration; }
		}

		// A speed-based tween's duration comes from the distance to go, read now when a sequence needs it.
		internal void ResolveDuration()
		{
			if (!speedBased || durationResolved)
			{
				return;
			}
			durationResolved = true;
			duration = 0;
			foreach (ABSTweenPlugin plugin in plugins)
			{
				plugin.Startup(speed, true);
				duration = Math.Max(duration, plugin.duration);
			}
		}

		void Startup()
		{
			started = true;
			foreach (ABSTweenPlugin plugin in plugins)
			{
				plugin.Startup(speedBased ? speed : duration, speedBased);
			}
			if (speedBased && !durationResolved)
			{
				durationResolved = true;
				foreach (ABSTweenPlugin plugin in plugins)
				{
					duration = Math.Max(duration, plugin.duration);
				}
			}
			if (onStart != null)
			{
				Call(() => onStart());
			}
		}

		internal override void Goto(float p_time)
		{
			if (isKilled || completed)
			{
				return;
			}
			elapsed = p_time;
			if (p_time < delay)
			{
				return;
			}
			if (!started)
			{
				Startup();
				if (isKilled)
				{
					return;
				}
			}
			float time = p_time - delay;
			bool done = time >= base.fullDuration;
			float position = duration;
			if (done)
			{
				if (loopType == LoopType.Yoyo && loops % 2 == 0)
				{
					position = 0;
				}
			}
			else if (duration > 0)
			{
				int loop = (int)Math.Floor(time / duration);
				position = time - loop * duration;
				if (loopType == LoopType.Yoyo && loop % 2 == 1)
				{
					position = duration - position;
				}
			}
			SetPosition(position);
			if (done)
			{
				Completed();
				if (onComplete != null)
				{
					Call(() => onComplete());
				}
				if (onCompleteWParms != null)
				{
					Call(() => onCompleteWParms(new TweenEvent(this, onCompleteParms)));
				}
			}
		}

		void SetPosition(float p_position)
		{
			foreach (ABSTweenPlugin plugin in plugins)
			{
				plugin.Update(p_position >= duration ? float.PositiveInfinity : p_position);
			}
		}

		internal override void Rewind()
		{
			completed = false;
			elapsed = 0;
			if (started && !isKilled)
			{
				SetPosition(0);
			}
		}

		internal override bool IsTargetDestroyed()
		{
			UnityEngine.Object engineObject = target as UnityEngine.Object;
			return !ReferenceEquals(engineObject, null) && engineObject == null;
		}
	}
}
