// Stand-in for HOTween's built-in plugins (PlugFloat, PlugInt, PlugDouble, PlugVector2/3/4, PlugColor, PlugQuaternion): tweens a member of any of those types to a plain end value.
using System;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;

namespace Holoville.HOTween.Plugins
{
	internal class PlugValue : ABSTweenPlugin
	{
		enum Kind { Number, Vector2, Vector3, Vector4, Color, Rotation }

		Kind kind;
		bool shortestRotation;
		double[] typedStartVal, typedEndVal, changeVal;

		internal PlugValue(object p_endVal, bool p_isRelative) : base(p_endVal, p_isRelative)
		{
		}

		internal override bool Accepts(Type p_memberType)
		{
			if (p_memberType == typeof(Quaternion)) kind = Kind.Rotation;
			else if (p_memberType == typeof(Vector2)) kind = Kind.Vector2;
			else if (p_memberType == typeof(Vector3)) kind = Kind.Vector3;
			else if (p_memberType == typeof(Vector4)) kind = Kind.Vector4;
			else if (p_memberType == typeof(Color)) kind = Kind.Color;
			else if (p_memberType.IsPrimitive && p_memberType != typeof(bool) && p_memberType != typeof(char)) kind = Kind.Number;
			else return false;
			return ToArray(_endVal) != null && (kind == Kind.Number) == (_endVal is IConvertible);
		}

		protected override object startVal
		{
			get { return _startVal; }
			set { _startVal = value; typedStartVal = ToArray(value); }
		}

		protected override object endVal
		{
			get { return _endVal; }
			set
			{
				_endVal = value;
				typedEndVal = ToArray(value);
				// A Quaternion goes the shortest way; Euler angles given as a Vector3 may go beyond 360.
				shortestRotation = kind == Kind.Rotation && value is Quaternion && !isRelative;
			}
		}

		protected override float GetSpeedBasedDuration(float p_speed)
		{
			double distance = 0;
			foreach (double change in changeVal)
			{
				distance += change * change;
			}
			return Math.Abs((float)Math.Sqrt(distance) / p_speed);
		}

		protected override void SetChangeVal()
		{
			changeVal = new double[typedStartVal.Length];
			for (int i = 0; i < changeVal.Length; i++)
			{
				if (i >= typedEndVal.Length)
				{
					continue;
				}
				changeVal[i] = isRelative ? typedEndVal[i] : typedEndVal[i] - typedStartVal[i];
				if (shortestRotation)
				{
					changeVal[i] = ((changeVal[i] % 360) + 540) % 360 - 180;
				}
			}
		}

		protected override void SetIncremental(int p_diffIncr)
		{
			for (int i = 0; i < typedStartVal.Length; i++)
			{
				typedStartVal[i] += changeVal[i] * p_diffIncr;
			}
		}

		protected override void DoUpdate(float p_totElapsed)
		{
			double[] v = new double[typedStartVal.Length];
			if (kind == Kind.Number && p_totElapsed < _duration)
			{
				v[0] = ease(p_totElapsed, (float)typedStartVal[0], (float)changeVal[0], _duration, tweenObj.easeOvershootOrAmplitude, tweenObj.easePeriod);
			}
			else
			{
				// The end of the tween lands exactly on its end value.
				double f = p_totElapsed < _duration ? ease(p_totElapsed, 0f, 1f, _duration, tweenObj.easeOvershootOrAmplitude, tweenObj.easePeriod) : 1;
				for (int i = 0; i < v.Length; i++)
				{
					v[i] = typedStartVal[i] + changeVal[i] * f;
				}
			}
			switch (kind)
			{
				case Kind.Number: SetValue(v[0]); break;
				case Kind.Vector2: SetValue(new Vector2((float)v[0], (float)v[1])); break;
				case Kind.Vector3: SetValue(new Vector3((float)v[0], (float)v[1], (float)v[2])); break;
				case Kind.Vector4: SetValue(new Vector4((float)v[0], (float)v[1], (float)v[2], (float)v[3])); break;
				case Kind.Color: SetValue(new Color((float)v[0], (float)v[1], (float)v[2], (float)v[3])); break;
				default: SetValue(Quaternion.Euler((float)v[0], (float)v[1], (float)v[2])); break;
			}
		}

		// The value's components, a rotation's as Euler angles.
		static double[] ToArray(object p_value)
		{
			if (p_value is Quaternion) p_value = ((Quaternion)p_value).eulerAngles;
			if (p_value is Vector2) { Vector2 v = (Vector2)p_value; return new double[] { v.x, v.y }; }
			if (p_value is Vector3) { Vector3 v = (Vector3)p_value; return new double[] { v.x, v.y, v.z }; }
			if (p_value is Vector4) { Vector4 v = (Vector4)p_value; return new double[] { v.x, v.y, v.z, v.w }; }
			if (p_value is Color) { Color c = (Color)p_value; return new double[] { c.r, c.g, c.b, c.a }; }
			if (p_value is IConvertible && !(p_value is string) && !(p_value is bool)) return new double[] { Convert.ToDouble(p_value) };
			return null;
		}
	}
}
