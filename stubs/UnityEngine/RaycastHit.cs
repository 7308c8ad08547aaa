// Stand-in for UnityEngine.RaycastHit (Unity engine): where a ray hit.
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Collider collider { get; set; }
	}
}
