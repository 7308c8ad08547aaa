// Stand-in for UnityEngine.GameObject (Unity engine): a named, tagged object in the hierarchy carrying components,
// active or not; lifecycle calls go through PlayerLoop.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool live;                 // in the running world (false: a prefab template in limbo)
		internal bool activeCached;         // activeInHierarchy as last propagated
		internal bool dontDestroyOnLoad;
		bool active = true;

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			live = PlayerLoop.CreatingLive;
			activeCached = live;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			PlayerLoop.Register(this);
		}

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy { get { return activeCached; } }

		// Active ignoring whether the object is live (prefab templates count as active for child searches).
		internal bool ActiveChain
		{
			get { return active && (transform.parentTransform == null || transform.parentTransform.gameObject.ActiveChain); }
		}

		public void SetActive(bool value)
		{
			if (active != value)
			{
				active = value;
				PlayerLoop.RefreshActive(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType) || componentType == typeof(Transform))
			{
				Debug.LogError("AddComponent: cannot add " + componentType + " to " + name);
				return null;
			}
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(componentType, true);
			}
			catch (System.Reflection.TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
			c.gameObject = this;
			components.Add(c);
			PlayerLoop.Register(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T && !c.isDestroyed)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.isDestroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			foreach (Component c in ComponentsBelow(typeof(T), false))
			{
				return (T)(object)c;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			foreach (Component c in ComponentsBelow(typeof(T), includeInactive))
			{
				found.Add((T)(object)c);
			}
			return found.ToArray();
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.parentTransform)
			{
				if (t.gameObject.ActiveChain)
				{
					Component c = t.gameObject.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		// Depth first over this object and its descendants, active ones only unless asked.
		internal IEnumerable<Component> ComponentsBelow(Type type, bool includeInactive)
		{
			if (!includeInactive && !ActiveChain)
			{
				yield break;
			}
			foreach (Component c in components.ToArray())
			{
				if (type.IsInstanceOfType(c) && !c.isDestroyed)
				{
					yield return c;
				}
			}
			foreach (Transform child in transform.children.ToArray())
			{
				foreach (Component c in child.gameObject.ComponentsBelow(type, includeInactive))
				{
					yield return c;
				}
			}
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		// Calls the method by reflection on every MonoBehaviour of an active object.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeCached)
			{
				foreach (Component c in components.ToArray())
				{
					if (c is MonoBehaviour && !c.isDestroyed && ScriptMethods.CallMessage(c, methodName, value))
					{
						received = true;
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
			}
		}

		// Active objects only: by name, or by path "a/b" ("/a/b": from a root object).
		public static GameObject Find(string name)
		{
			foreach (GameObject go in PlayerLoop.LiveObjects())
			{
				if (go.activeCached && (name.Contains("/") ? go.PathMatches(name) : go.name == name))
				{
					return go;
				}
			}
			return null;
		}

		bool PathMatches(string path)
		{
			string[] parts = path.TrimStart('/').Split('/');
			Transform t = transform;
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t == null || t.gameObject.name != parts[i])
				{
					return false;
				}
				t = t.parentTransform;
			}
			return !path.StartsWith("/") || t == null;
		}
	}
}
