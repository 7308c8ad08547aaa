// Stand-in only: which fields Unity serializes (what the editor fills and Instantiate copies): instance fields that are
// public or [SerializeField], not [NonSerialized] or readonly, of a serializable type: primitives, enums, strings, engine
// objects, engine value types, [Serializable] classes and structs of the game and libraries, and arrays/List<T> of these.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class SerializedFields
	{
		const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly Dictionary<Type, FieldInfo[]> byType = new Dictionary<Type, FieldInfo[]>();

		internal static FieldInfo[] Of(Type type)
		{
			FieldInfo[] fields;
			if (!byType.TryGetValue(type, out fields))
			{
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(Declared))
					{
						if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && IsSerializable(f.FieldType))
						{
							list.Add(f);
						}
					}
				}
				byType[type] = fields = list.ToArray();
			}
			return fields;
		}

		static bool IsEngineBase(Type t)
		{
			return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object);
		}

		static bool IsSerializable(Type t)
		{
			Type element = ElementType(t);
			if (element != null)
			{
				return ElementType(element) == null && IsSerializable(element);
			}
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| (t.IsValueType && t.Namespace == "UnityEngine") || IsPlainSerializable(t);
		}

		// A [Serializable] class or struct of the game or a library (System collections and the like excluded).
		internal static bool IsPlainSerializable(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsPrimitive && !t.IsEnum && t != typeof(string)
				&& !t.IsArray && !t.IsGenericType && !t.IsAbstract && !t.IsInterface
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t)
				&& t.Assembly != typeof(object).Assembly && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		// The element type of an array or List<T>; null for anything else.
		internal static Type ElementType(Type t)
		{
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 ? t.GetElementType() : null;
			}
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
		}
	}
}
