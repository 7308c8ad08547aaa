// Stand-in for UnityEngine.Collider (Unity engine): an enabled flag, nothing is hit.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}
}
