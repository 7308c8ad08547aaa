// Stand-in for UnityEngine.Object (Unity engine): the base of every engine object: name, instance id,
// Unity's fake null (a destroyed object compares equal to null), and the static Instantiate/Destroy/Find family.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int lastInstanceId;

		int instanceId = ++lastInstanceId;
		string objectName = "";

		// Set once Destroy has taken effect (end of frame); from then on the object is "null".
		internal bool isDestroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public int GetInstanceID()
		{
			return instanceId;
		}

		// A field-by-field copy (Instantiate of an asset): a new object, not destroyed.
		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceId = ++lastInstanceId;
			copy.isDestroyed = false;
			return copy;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.isDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			return other == null || o != null ? this == o : false;
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, null);
		}

		// Takes effect at the end of the frame (after t simulated seconds when given).
		public static void Destroy(Object obj, float t = 0f)
		{
			if (!IsNull(obj))
			{
				PlayerLoop.ScheduleDestroy(obj, t);
			}
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go != null)
			{
				go.transform.Root.gameObject.dontDestroyOnLoad = true;
			}
		}

		// Of several live objects of the type, the newest, as the engine finds them.
		public static Object FindObjectOfType(Type type)
		{
			Object newest = null;
			foreach (Object o in PlayerLoop.FindLive(type))
			{
				newest = o;
			}
			return newest;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return new List<Object>(PlayerLoop.FindLive(type)).ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in PlayerLoop.FindLive(typeof(T)))
			{
				found.Add((T)o);
			}
			return found.ToArray();
		}
	}
}
