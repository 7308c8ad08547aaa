// Stand-in for Holoville.HOTween.Plugins.Core.ABSTweenPlugin (HOTween): moves one member of a tween's target; base of the value plugins and of the game's PlugDouble.
using System;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween.Plugins.Core
{
	public abstract class ABSTweenPlugin
	{
		const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		protected object _startVal;
		protected object _endVal;
		protected float _duration;
		protected bool isRelative;
		protected Tweener tweenObj;
		protected TweenDelegate.EaseFunc ease;

		bool easeSet;
		object target;
		PropertyInfo propInfo;
		FieldInfo fieldInfo;

		protected ABSTweenPlugin(object p_endVal, bool p_isRelative)
		{
			_endVal = p_endVal;
			isRelative = p_isRelative;
		}

		protected ABSTweenPlugin(object p_endVal, EaseType p_easeType, bool p_isRelative) : this(p_endVal, p_isRelative)
		{
			ease = Easing.Get(p_easeType);
			easeSet = true;
		}

		protected ABSTweenPlugin(object p_endVal, AnimationCurve p_easeAnimCurve, bool p_isRelative) : this(p_endVal, p_isRelative)
		{
			ease = Easing.Get(p_easeAnimCurve);
			easeSet = true;
		}

		protected abstract object startVal { get; set; }

		protected abstract object endVal { get; set; }

		protected abstract float GetSpeedBasedDuration(float p_speed);

		protected abstract void SetChangeVal();

		protected abstract void SetIncremental(int p_diffIncr);

		protected virtual void SetIncrementalRestart()
		{
		}

		protected abstract void DoUpdate(float p_totElapsed);

		internal float duration { get { return _duration; } }

		internal Type memberType { get { return propInfo != null ? propInfo.PropertyType : fieldInfo.FieldType; } }

		// Whether this plugin can move a member of the given type.
		internal virtual bool Accepts(Type p_memberType)
		{
			return true;
		}

		// Binds the plugin to its tween and to the named property or field of the target's runtime type.
		internal bool Init(Tweener p_tweenObj, object p_target, string p_propName, TweenDelegate.EaseFunc p_ease)
		{
			tweenObj = p_tweenObj;
			target = p_target;
			if (!easeSet)
			{
				ease = p_ease;
			}
			for (Type type = p_target == null ? null : p_target.GetType(); type != null && propInfo == null && fieldInfo == null; type = type.BaseType)
			{
				propInfo = type.GetProperty(p_propName, MemberFlags);
				if (propInfo != null && (!propInfo.CanRead || !propInfo.CanWrite || propInfo.GetIndexParameters().Length > 0))
				{
					propInfo = null;
				}
				fieldInfo = propInfo == null ? type.GetField(p_propName, MemberFlags) : null;
			}
			if (propInfo == null && fieldInfo == null)
			{
				Debug.LogWarning("HOTween: " + (p_target == null ? "null" : p_target.GetType().Name) + " has no property or field \"" + p_propName + "\" to tween");
				return false;
			}
			if (!Accepts(memberType))
			{
				Debug.LogWarning("HOTween: can't tween " + p_target.GetType().Name + "." + p_propName + " of type " + memberType.Name + " to " + _endVal);
				return false;
			}
			endVal = _endVal;
			return true;
		}

		// Reads the start value when the tween starts; a speed-based tween's duration comes from the distance.
		internal void Startup(float p_durationOrSpeed, bool p_speedBased)
		{
			startVal = GetValue();
			SetChangeVal();
			_duration = p_speedBased ? GetSpeedBasedDuration(p_durationOrSpeed) : p_durationOrSpeed;
			if (float.IsNaN(_duration) || _duration < 0)
			{
				_duration = 0;
			}
		}

		internal void Update(float p_totElapsed)
		{
			if (_duration > 0)
			{
				DoUpdate(Math.Max(0, Math.Min(p_totElapsed, _duration)));
				return;
			}
			// A tween of no length lands on its end.
			_duration = 1;
			DoUpdate(1);
			_duration = 0;
		}

		protected object GetValue()
		{
			return propInfo != null ? propInfo.GetValue(target, null) : fieldInfo.GetValue(target);
		}

		protected void SetValue(object p_value)
		{
			Type type = memberType;
			if (p_value != null && !type.IsInstanceOfType(p_value) && p_value is IConvertible)
			{
				if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(byte))
				{
					p_value = Math.Round(Convert.ToDouble(p_value));
				}
				p_value = Convert.ChangeType(p_value, type);
			}
			if (propInfo != null)
			{
				propInfo.SetValue(target, p_value, null);
			}
			else
			{
				fieldInfo.SetValue(target, p_value);
			}
		}
	}
}
