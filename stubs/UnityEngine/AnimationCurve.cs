// Stand-in for UnityEngine.AnimationCurve (Unity engine): keys evaluated by Hermite interpolation, clamped at the ends.
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] keyframes;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])keyframes.Clone(); }
			set
			{
				keyframes = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
				Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return keyframes.Length; } }

		public float Evaluate(float time)
		{
			int n = keyframes.Length;
			if (n == 0)
			{
				return 0f;
			}
			if (time <= keyframes[0].time)
			{
				return keyframes[0].value;
			}
			if (time >= keyframes[n - 1].time)
			{
				return keyframes[n - 1].value;
			}
			int i = 1;
			while (keyframes[i].time < time)
			{
				i++;
			}
			Keyframe k0 = keyframes[i - 1], k1 = keyframes[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
			{
				return k0.value;
			}
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * k0.outTangent * dt
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
		}
	}
}
