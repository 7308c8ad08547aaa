// Stand-in for Holoville.HOTween.TweenParms (HOTween): the members, ease, delay, loops and callbacks a tween is made with.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public class TweenParms
	{
		readonly List<(string name, object endValOrPlugin, bool isRelative)> props = new List<(string, object, bool)>();
		internal float delay;
		internal EaseType easeType = EaseType.EaseOutQuad;
		internal AnimationCurve easeCurve;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal bool speedBased;
		internal TweenDelegate.TweenCallback onStart;
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallbackWParms onCompleteWParms;
		internal object[] onCompleteParms;

		// The end value, or a plugin (which then says itself whether it is relative).
		public TweenParms Prop(string p_propName, object p_endValOrPlugin)
		{
			return Prop(p_propName, p_endValOrPlugin, false);
		}

		public TweenParms Prop(string p_propName, object p_endValOrPlugin, bool p_isRelative)
		{
			props.Add((p_propName, p_endValOrPlugin, p_isRelative));
			return this;
		}

		public TweenParms Delay(float p_delay)
		{
			delay = p_delay;
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			easeType = p_easeType;
			easeCurve = null;
			return this;
		}

		public TweenParms Ease(AnimationCurve p_easeAnimationCurve)
		{
			easeCurve = p_easeAnimationCurve;
			return this;
		}

		public TweenParms Loops(int p_loops)
		{
			loops = p_loops;
			return this;
		}

		public TweenParms Loops(int p_loops, LoopType p_loopType)
		{
			loops = p_loops;
			loopType = p_loopType;
			return this;
		}

		// The tween's duration is then a speed, in units per second.
		public TweenParms SpeedBased()
		{
			speedBased = true;
			return this;
		}

		public TweenParms OnStart(TweenDelegate.TweenCallback p_function)
		{
			onStart = p_function;
			return this;
		}

		// Preferred where both fit, so that a parameterless `delegate { }` means this one.
		[OverloadResolutionPriority(1)]
		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			onCompleteWParms = null;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
		{
			onCompleteWParms = p_function;
			onCompleteParms = p_funcParms;
			onComplete = null;
			return this;
		}

		// One plugin per member, made afresh for each tween from a plain end value.
		internal IEnumerable<KeyValuePair<string, ABSTweenPlugin>> CreatePlugins()
		{
			foreach (var prop in props)
			{
				ABSTweenPlugin plugin = prop.endValOrPlugin as ABSTweenPlugin ?? new PlugValue(prop.endValOrPlugin, prop.isRelative);
				yield return new KeyValuePair<string, ABSTweenPlugin>(prop.name, plugin);
			}
		}
	}
}
