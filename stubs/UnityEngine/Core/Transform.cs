// Stand-in for UnityEngine.Transform (Unity engine): position, rotation and scale in a parent/child hierarchy.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent)
		{
			SetParent(newParent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (ReferenceEquals(newParent, parentTransform))
			{
				return;
			}
			for (Transform t = newParent; t != null; t = t.parentTransform)
			{
				if (t == this)
				{
					Debug.LogError("SetParent: " + name + " cannot be its own ancestor");
					return;
				}
			}
			Vector3 worldPos = position, worldScale = LossyScale;
			Quaternion worldRot = rotation;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				localScl = newParent == null ? worldScale : Divide(worldScale, newParent.LossyScale);
			}
			PlayerLoop.RefreshActive(gameObject);
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			// An index outside 0..childCount-1 throws ArgumentOutOfRangeException from the list
			// here, whereas Unity throws a UnityException saying the child is out of bounds.
			return children[index];
		}

		// A direct child by name, or a path "a/b" down through children.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				t = t.children.Find(c => c.gameObject.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		internal Transform Root
		{
			get { return parentTransform == null ? this : parentTransform.Root; }
		}

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		public Quaternion localRotation
		{
			get { return localRot; }
			set { localRot = value; }
		}

		public Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.ToWorld(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.ToLocal(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Inverse(parentTransform.rotation) * value; }
		}

		// Moves along the object's own axes.
		public void Translate(Vector3 translation)
		{
			position = position + rotation * translation;
		}

		internal Vector3 LossyScale
		{
			get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.LossyScale, localScl); }
		}

		Vector3 ToWorld(Vector3 p)
		{
			Vector3 v = localPos + localRot * Vector3.Scale(localScl, p);
			return parentTransform == null ? v : parentTransform.ToWorld(v);
		}

		Vector3 ToLocal(Vector3 p)
		{
			Vector3 q = parentTransform == null ? p : parentTransform.ToLocal(p);
			return Divide(Inverse(localRot) * (q - localPos), localScl);
		}

		static Quaternion Inverse(Quaternion q)
		{
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
		}
	}
}
