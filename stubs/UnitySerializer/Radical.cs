// Stand-in for Radical (whydoidoit's UnitySerializer package): hierarchy helpers over the UnityEngine stand-in.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Radical
{
	/// <summary>Parents child under parent (null: the scene root), keeping its local position, rotation and scale.</summary>
	public static void SetParent(GameObject child, GameObject parent)
	{
		child.transform.SetParent(parent == null ? null : parent.transform, false);
	}

	/// <summary>Destroys the object's component of that type, if it has one.</summary>
	public static void RemoveComponent(GameObject gameObject, Type componentType)
	{
		Component component = gameObject.GetComponent(componentType);
		if (component != null)
		{
			Object.Destroy(component);
		}
	}
}
