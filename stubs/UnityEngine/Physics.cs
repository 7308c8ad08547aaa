// Stand-in for UnityEngine.Physics (Unity engine): no physics scene, so nothing is ever hit.
namespace UnityEngine
{
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}
