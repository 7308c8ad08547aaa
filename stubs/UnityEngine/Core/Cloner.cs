// Stand-in only: Object.Instantiate as Unity does it: the whole object tree is cloned (root named "...(Clone)"), every
// component with its serialized fields copied; references into the cloned tree point at the clones, lists and arrays
// are new, [Serializable] classes deep-copied, other references shared; non-serialized fields keep their defaults;
// a field the prefab left empty stays empty in the clone (no editor default when cloned inside a build).
// The clone is then live: Awake/OnEnable run on its active objects (at EndBuild when inside a build).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const int MaxNesting = 7;

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				Debug.LogError("Instantiate: the object to clone is null");
				return null;
			}
			GameObject go = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (go == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			BuildContext ctx = PlayerLoop.BeginClone();
			GameObject clone;
			try
			{
				clone = CloneObjects(go, null, map);
				clone.name = go.name + "(Clone)";
				if (position.HasValue)
				{
					clone.transform.position = position.Value;
					clone.transform.rotation = rotation.Value;
				}
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					if (pair.Key is Component)
					{
						CopyFields(pair.Key, pair.Value, map);
					}
				}
			}
			finally
			{
				PlayerLoop.EndClone(ctx);
			}
			Object result;
			map.TryGetValue(original, out result);
			return result;
		}

		static GameObject CloneObjects(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(source.name);
			clone.layer = source.layer;
			clone.tag = source.tag;
			if (!source.activeSelf)
			{
				clone.SetActive(false);
			}
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;
			if (parent != null)
			{
				clone.transform.SetParent(parent, false);
			}
			foreach (Component c in source.components.ToArray())
			{
				if (!(c is Transform) && !c.isDestroyed)
				{
					Component copy = clone.AddComponent(c.GetType());
					if (copy is Behaviour)
					{
						((Behaviour)copy).isEnabled = ((Behaviour)c).isEnabled;
					}
					map[c] = copy;
				}
			}
			foreach (Transform child in source.transform.children.ToArray())
			{
				CloneObjects(child.gameObject, clone.transform, map);
			}
			return clone;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields.Of(source.GetType()))
			{
				f.SetValue(target, Copy(f.GetValue(source), map, 0));
				if (EditorDefaults.IsLeftEmpty(source, f))
				{
					EditorDefaults.LeaveEmpty(target, f);
				}
			}
		}

		static object Copy(object value, Dictionary<Object, Object> map, int nesting)
		{
			if (value == null || value is string || value.GetType().IsValueType)
			{
				return value;
			}
			Object o = value as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type type = value.GetType();
			Type element = SerializedFields.ElementType(type);
			if (element != null)
			{
				IList source = (IList)value;
				IList copy = type.IsArray ? Array.CreateInstance(element, source.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < source.Count; i++)
				{
					object item = Copy(source[i], map, nesting + 1);
					if (type.IsArray)
					{
						copy[i] = item;
					}
					else
					{
						copy.Add(item);
					}
				}
				return copy;
			}
			object plain = SerializedFields.IsPlainSerializable(type) && nesting < MaxNesting ? EditorDefaults.Create(type) : null;
			if (plain != null)
			{
				foreach (FieldInfo f in SerializedFields.Of(type))
				{
					f.SetValue(plain, Copy(f.GetValue(value), map, nesting + 1));
				}
				return plain;
			}
			return value;
		}
	}
}
