// Stand-in only (what the Unity player does): finds a script's lifecycle and message methods by name, as Unity does
// (any access, most derived declaration first, base classes included), cached per type, and calls them logging exceptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal sealed class ScriptMethods
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly Dictionary<Type, ScriptMethods> byType = new Dictionary<Type, ScriptMethods>();
		static readonly Dictionary<(Type, string), MethodInfo[]> byName = new Dictionary<(Type, string), MethodInfo[]>();

		internal readonly MethodInfo Awake, Start, Update, LateUpdate, FixedUpdate, OnEnable, OnDisable, OnDestroy;
		internal readonly MethodInfo OnApplicationQuit, OnApplicationPause, OnLevelWasLoaded;

		ScriptMethods(Type t)
		{
			Awake = Find(t, "Awake", 0);
			Start = Find(t, "Start", 0);
			Update = Find(t, "Update", 0);
			LateUpdate = Find(t, "LateUpdate", 0);
			FixedUpdate = Find(t, "FixedUpdate", 0);
			OnEnable = Find(t, "OnEnable", 0);
			OnDisable = Find(t, "OnDisable", 0);
			OnDestroy = Find(t, "OnDestroy", 0);
			OnApplicationQuit = Find(t, "OnApplicationQuit", 0);
			OnApplicationPause = Find(t, "OnApplicationPause", 1);
			OnLevelWasLoaded = Find(t, "OnLevelWasLoaded", 1);
		}

		internal static ScriptMethods Of(Type t)
		{
			ScriptMethods m;
			if (!byType.TryGetValue(t, out m))
			{
				byType[t] = m = new ScriptMethods(t);
			}
			return m;
		}

		static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object);
		}

		static MethodInfo Find(Type t, string name, int parameterCount)
		{
			foreach (MethodInfo m in Named(t, name))
			{
				if (m.GetParameters().Length == parameterCount)
				{
					return m;
				}
			}
			return null;
		}

		// Methods of that name with no or one parameter, most derived first.
		static MethodInfo[] Named(Type type, string name)
		{
			MethodInfo[] found;
			if (!byName.TryGetValue((type, name), out found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; !IsEngineBase(t); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(Declared))
					{
						if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1
							&& !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition()))
						{
							list.Add(m);
						}
					}
				}
				byName[(type, name)] = found = list.ToArray();
			}
			return found;
		}

		// Calls the method; an exception inside it is logged, as Unity logs it, and null returned.
		internal static object Invoke(object target, MethodInfo m, params object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// A cheap per-instance call for the per-frame methods.
		internal static Action Bind(object target, MethodInfo m)
		{
			if (m == null)
			{
				return null;
			}
			if (m.ReturnType == typeof(void))
			{
				return (Action)Delegate.CreateDelegate(typeof(Action), target, m);
			}
			return () => m.Invoke(target, null);
		}

		// SendMessage/Invoke: a method taking the value (or nothing); false when the script has none of that name.
		internal static bool CallMessage(object target, string name, object value)
		{
			MethodInfo zero = null, one = null;
			foreach (MethodInfo m in Named(target.GetType(), name))
			{
				ParameterInfo[] p = m.GetParameters();
				if (p.Length == 0 && zero == null)
				{
					zero = m;
				}
				else if (p.Length == 1 && one == null && (value == null || p[0].ParameterType.IsInstanceOfType(value)))
				{
					one = m;
				}
			}
			MethodInfo chosen = value != null ? one ?? zero : zero ?? one;
			if (chosen == null)
			{
				return false;
			}
			object[] args = chosen.GetParameters().Length == 0 ? null : new object[] { value ?? Default(chosen.GetParameters()[0].ParameterType) };
			Invoke(target, chosen, args);
			return true;
		}

		static object Default(Type t)
		{
			return t.IsValueType ? Activator.CreateInstance(t) : null;
		}

		// StartCoroutine(name[, value]): calls the IEnumerator method of that name.
		internal static IEnumerator CallCoroutineMethod(object target, string name, object value)
		{
			MethodInfo m = Array.Find(Named(target.GetType(), name), x => typeof(IEnumerator).IsAssignableFrom(x.ReturnType));
			if (m != null)
			{
				object[] args = m.GetParameters().Length == 0 ? null : new object[] { value ?? Default(m.GetParameters()[0].ParameterType) };
				return Invoke(target, m, args) as IEnumerator;
			}
			Debug.LogError("Coroutine '" + name + "' couldn't be started!");
			return null;
		}
	}
}
