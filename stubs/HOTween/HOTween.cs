// Stand-in for Holoville.HOTween.HOTween (HOTween): makes tweens and advances them every frame from a "HOTween" object it creates on first use.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public class HOTween : MonoBehaviour
	{
		static readonly List<ABSTween> tweens = new List<ABSTween>();
		static HOTween it;

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			Tweener tweener = new Tweener(p_target, p_duration, p_parms ?? new TweenParms());
			Add(tweener);
			return tweener;
		}

		public static Tweener To(object p_target, float p_duration, string p_propName, object p_endVal)
		{
			return To(p_target, p_duration, new TweenParms().Prop(p_propName, p_endVal));
		}

		// Kills every tween and sequence, without completing them.
		public static int Kill()
		{
			ABSTween[] all = tweens.ToArray();
			foreach (ABSTween tween in all)
			{
				tween.Kill();
			}
			return all.Length;
		}

		// Kills every tween on the target, those inside sequences too.
		public static int Kill(object p_target)
		{
			List<Tweener> tweeners = GetTweenersByTarget(p_target, true);
			foreach (Tweener tweener in tweeners)
			{
				tweener.Kill();
			}
			return tweeners.Count;
		}

		public static int Kill(Tweener p_tweener)
		{
			if (p_tweener == null || p_tweener.isKilled)
			{
				return 0;
			}
			p_tweener.Kill();
			return 1;
		}

		public static List<Tweener> GetTweenersByTarget(object p_target, bool p_includeNestedTweens)
		{
			List<Tweener> found = new List<Tweener>();
			foreach (ABSTween tween in tweens)
			{
				Tweener tweener = tween as Tweener;
				if (tweener != null && !tweener.isKilled && ReferenceEquals(tweener.target, p_target))
				{
					found.Add(tweener);
				}
				else if (p_includeNestedTweens && tween is Sequence)
				{
					((Sequence)tween).CollectTweeners(p_target, found);
				}
			}
			return found;
		}

		// Registers a new tween; the updater object is made on first use, and again if it was destroyed.
		internal static void Add(ABSTween p_tween)
		{
			if (it == null)
			{
				GameObject go = new GameObject("HOTween");
				it = go.AddComponent<HOTween>();
				DontDestroyOnLoad(go);
			}
			tweens.Add(p_tween);
		}

		internal static void Remove(ABSTween p_tween)
		{
			tweens.Remove(p_tween);
		}

		void Update()
		{
			if (this != it)
			{
				return;
			}
			foreach (ABSTween tween in tweens.ToArray())
			{
				if (tween.isKilled || tween.completed || tween.isPaused || tween.owner != null)
				{
					continue;
				}
				if (tween.IsTargetDestroyed())
				{
					tween.Kill();
					continue;
				}
				try
				{
					tween.Goto(tween.elapsed + Time.deltaTime);
				}
				catch (Exception e)
				{
					// As in Unity the error is logged; the broken tween stops instead of failing every frame.
					Debug.LogException(e);
					tween.Kill();
				}
			}
		}

		void OnDestroy()
		{
			if (this == it)
			{
				Kill();
				it = null;
			}
		}
	}
}
