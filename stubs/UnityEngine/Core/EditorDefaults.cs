// Stand-in only: what the Unity editor would have given the serialized fields of a scene or prefab that is not
// written. Every serialized field left null gets: a string "", an array or List<T> empty, a [Serializable] class a
// new instance (filled the same way), an asset (AudioClip, Texture2D, Material, tk2d data, any other non-component
// engine object) a blank placeholder named after the field, a GameObject or component field a blank child object
// named after the field carrying that component (filled the same way) - except that where the scene being built holds
// exactly one component of that MonoBehaviour type, the field gets it. Blank children stop at depth 4, and never
// repeat a type of the chain of components that led to them (a field that could hold its own owner gets nothing).
// A field a prefab file leaves empty ('none') stays null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class EditorDefaults
	{
		const int MaxDepth = 4;
		const int MaxNesting = 7;

		static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();
		static readonly Dictionary<object, List<FieldInfo>> leftEmpty = new Dictionary<object, List<FieldInfo>>(ReferenceEqualityComparer.Instance);

		// The field of that object was left empty in the editor: it gets no default.
		internal static void LeaveEmpty(object target, FieldInfo field)
		{
			List<FieldInfo> fields;
			if (!leftEmpty.TryGetValue(target, out fields))
			{
				leftEmpty[target] = fields = new List<FieldInfo>();
			}
			fields.Add(field);
		}

		internal static bool IsLeftEmpty(object target, FieldInfo field)
		{
			List<FieldInfo> fields;
			return leftEmpty.TryGetValue(target, out fields) && fields.Contains(field);
		}

		// Fills the components created in the build (and the blank children it makes, which join the list).
		internal static void Fill(List<Component> created)
		{
			Component[] scene = created.ToArray();
			Dictionary<Type, Component> unique = new Dictionary<Type, Component>();
			Dictionary<Component, List<Type>> chains = new Dictionary<Component, List<Type>>();
			for (int i = 0; i < created.Count; i++)
			{
				Component c = created[i];
				if (c is Transform || c.isDestroyed || !c.gameObject)
				{
					continue;
				}
				List<Type> chain;
				if (!chains.TryGetValue(c, out chain))
				{
					chain = new List<Type> { c.GetType() };
				}
				FillObject(c, c.gameObject, chain, 0, scene, unique, chains);
			}
		}

		// chain: the component types from the built component down to the one being filled (depth = its length - 1);
		// scene, unique: the build's components and the "exactly one" answers; chains: those of the blank children made.
		static void FillObject(object target, GameObject owner, List<Type> chain, int nesting, Component[] scene, Dictionary<Type, Component> unique, Dictionary<Component, List<Type>> chains)
		{
			foreach (FieldInfo f in SerializedFields.Of(target.GetType()))
			{
				object value = f.GetValue(target);
				if (ReferenceEquals(value, null))
				{
					if (IsLeftEmpty(target, f))
					{
						continue;
					}
					value = Default(f.Name, f.FieldType, owner, chain, nesting, scene, unique, chains);
					if (value != null)
					{
						f.SetValue(target, value);
					}
				}
				else if (nesting < MaxNesting && !f.FieldType.IsValueType && SerializedFields.IsPlainSerializable(value.GetType()))
				{
					FillObject(value, owner, chain, nesting + 1, scene, unique, chains);
				}
				else if (nesting < MaxNesting && value is IList && !(value is Array && ((Array)value).Rank != 1))
				{
					foreach (object item in (IList)value)
					{
						if (item != null && !item.GetType().IsValueType && SerializedFields.IsPlainSerializable(item.GetType()))
						{
							FillObject(item, owner, chain, nesting + 1, scene, unique, chains);
						}
					}
				}
			}
		}

		static object Default(string name, Type type, GameObject owner, List<Type> chain, int nesting, Component[] scene, Dictionary<Type, Component> unique, Dictionary<Component, List<Type>> chains)
		{
			Type element = SerializedFields.ElementType(type);
			if (type == typeof(string))
			{
				return "";
			}
			if (element != null)
			{
				return type.IsArray ? Array.CreateInstance(element, 0) : Activator.CreateInstance(type);
			}
			if (type == typeof(GameObject))
			{
				return chain.Count <= MaxDepth ? BlankChild(owner, name) : null;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				Component only = Unique(type, scene, unique);
				if (only != null)
				{
					return only;
				}
				if (chain.Count > MaxDepth || chain.Exists(t => type.IsAssignableFrom(t)))
				{
					return null;
				}
				if (type == typeof(Transform))
				{
					return BlankChild(owner, name).transform;
				}
				Type kind = Concrete(type);
				if (kind == null)
				{
					return null;
				}
				Component c = BlankChild(owner, name).AddComponent(kind);
				if (c != null)
				{
					chains[c] = new List<Type>(chain) { kind };
				}
				return c;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return type == typeof(Object) ? null : Placeholder(type, name);
			}
			if (nesting < MaxNesting && !type.IsValueType && SerializedFields.IsPlainSerializable(type))
			{
				object instance = Create(type);
				if (instance != null)
				{
					FillObject(instance, owner, chain, nesting + 1, scene, unique, chains);
				}
				return instance;
			}
			return null;
		}

		static GameObject BlankChild(GameObject owner, string name)
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(owner.transform, false);
			return go;
		}

		// The one component of that MonoBehaviour type in the scene being built, if it holds exactly one.
		static Component Unique(Type type, Component[] scene, Dictionary<Type, Component> unique)
		{
			Component only;
			if (!typeof(MonoBehaviour).IsAssignableFrom(type))
			{
				return null;
			}
			if (!unique.TryGetValue(type, out only))
			{
				Component[] all = Array.FindAll(scene, c => type.IsInstanceOfType(c) && !c.isDestroyed);
				unique[type] = only = all.Length == 1 ? all[0] : null;
			}
			return only;
		}

		// A blank asset named after the field.
		internal static Object Placeholder(Type type, string name)
		{
			Type kind = Concrete(type);
			Object asset = kind == null ? null : Create(kind) as Object;
			if (asset != null)
			{
				asset.name = name;
			}
			return asset;
		}

		// The type itself, or for an abstract one its nearest concrete subclass in its assembly (shortest name first).
		static Type Concrete(Type type)
		{
			Type found;
			if (!concrete.TryGetValue(type, out found))
			{
				if (!type.IsAbstract)
				{
					found = type;
				}
				else
				{
					int best = int.MaxValue;
					foreach (Type t in type.Assembly.GetTypes())
					{
						if (!t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t))
						{
							int depth = 0;
							for (Type b = t; b != type; b = b.BaseType)
							{
								depth++;
							}
							int score = depth * 1000 + t.Name.Length;
							if (score < best || (score == best && string.CompareOrdinal(t.Name, found.Name) < 0))
							{
								best = score;
								found = t;
							}
						}
					}
				}
				concrete[type] = found;
			}
			return found;
		}

		// Through the parameterless constructor, or else the shortest one given default arguments.
		internal static object Create(Type type)
		{
			try
			{
				if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				{
					return Activator.CreateInstance(type, true);
				}
				ConstructorInfo[] ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				Array.Sort(ctors, (a, b) => a.GetParameters().Length - b.GetParameters().Length);
				foreach (ConstructorInfo ctor in ctors)
				{
					ParameterInfo[] p = ctor.GetParameters();
					object[] args = new object[p.Length];
					for (int i = 0; i < p.Length; i++)
					{
						args[i] = p[i].ParameterType.IsValueType ? Activator.CreateInstance(p[i].ParameterType) : null;
					}
					return ctor.Invoke(args);
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Cannot make a blank " + type.Name + ": " + (e.InnerException ?? e).Message);
			}
			return null;
		}
	}
}
