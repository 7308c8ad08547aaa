// Stand-in for HOTween's Holoville.HOTween.Core.Easing classes: Robert Penner's ease equations, and AnimationCurve easing.
using System;
using UnityEngine;

namespace Holoville.HOTween.Core
{
	internal static class Easing
	{
		const float HalfPi = (float)(Math.PI / 2);
		const float TwoPi = (float)(Math.PI * 2);

		internal static TweenDelegate.EaseFunc Get(EaseType p_easeType)
		{
			switch (p_easeType)
			{
				case EaseType.EaseInSine: return (t, b, c, d, a, p) => -c * (float)Math.Cos(t / d * HalfPi) + c + b;
				case EaseType.EaseOutSine: return (t, b, c, d, a, p) => c * (float)Math.Sin(t / d * HalfPi) + b;
				case EaseType.EaseInOutSine: return (t, b, c, d, a, p) => -c * 0.5f * ((float)Math.Cos(Math.PI * t / d) - 1) + b;
				case EaseType.EaseInQuad: return (t, b, c, d, a, p) => c * (t /= d) * t + b;
				case EaseType.EaseOutQuad: return (t, b, c, d, a, p) => -c * (t /= d) * (t - 2) + b;
				case EaseType.EaseInExpo: return (t, b, c, d, a, p) => t == 0 ? b : c * (float)Math.Pow(2, 10 * (t / d - 1)) + b - c * 0.001f;
				case EaseType.EaseOutElastic: return ElasticOut;
				case EaseType.EaseInOutElastic: return ElasticInOut;
				case EaseType.EaseInBack: return (t, b, c, d, s, p) => c * (t /= d) * t * ((s + 1) * t - s) + b;
				case EaseType.EaseOutBack: return (t, b, c, d, s, p) => c * ((t = t / d - 1) * t * ((s + 1) * t + s) + 1) + b;
				case EaseType.EaseOutBounce: return BounceOut;
				default: return (t, b, c, d, a, p) => c * t / d + b;
			}
		}

		// As HOTween's EaseCurve: the curve, stretched over the duration, gives the eased fraction.
		internal static TweenDelegate.EaseFunc Get(AnimationCurve p_curve)
		{
			return (t, b, c, d, a, p) =>
			{
				// An empty curve is read here as one unit long and gives its Evaluate value at 0;
				// HOTween's EaseCurve reads the last key's time without checking for keys.
				float curveLength = p_curve.length > 0 ? p_curve.keys[p_curve.length - 1].time : 1f;
				return c * p_curve.Evaluate(t / d * curveLength) + b;
			};
		}

		static float ElasticOut(float t, float b, float c, float d, float a, float p)
		{
			if (t == 0)
			{
				return b;
			}
			if ((t /= d) == 1)
			{
				return b + c;
			}
			if (p == 0)
			{
				p = d * 0.3f;
			}
			float s = ElasticShift(c, ref a, p);
			return a * (float)Math.Pow(2, -10 * t) * (float)Math.Sin((t * d - s) * TwoPi / p) + c + b;
		}

		static float ElasticInOut(float t, float b, float c, float d, float a, float p)
		{
			if (t == 0)
			{
				return b;
			}
			if ((t /= d * 0.5f) == 2)
			{
				return b + c;
			}
			if (p == 0)
			{
				p = d * (0.3f * 1.5f);
			}
			float s = ElasticShift(c, ref a, p);
			if (t < 1)
			{
				return -0.5f * (a * (float)Math.Pow(2, 10 * (t -= 1)) * (float)Math.Sin((t * d - s) * TwoPi / p)) + b;
			}
			return a * (float)Math.Pow(2, -10 * (t -= 1)) * (float)Math.Sin((t * d - s) * TwoPi / p) * 0.5f + c + b;
		}

		static float ElasticShift(float c, ref float a, float p)
		{
			if (a == 0 || (c > 0 && a < c) || (c < 0 && a < -c))
			{
				a = c;
				return p / 4;
			}
			return p / TwoPi * (float)Math.Asin(c / a);
		}

		static float BounceOut(float t, float b, float c, float d, float a, float p)
		{
			if ((t /= d) < 1 / 2.75f)
			{
				return c * (7.5625f * t * t) + b;
			}
			if (t < 2 / 2.75f)
			{
				return c * (7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f) + b;
			}
			if (t < 2.5f / 2.75f)
			{
				return c * (7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f) + b;
			}
			return c * (7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f) + b;
		}
	}
}
