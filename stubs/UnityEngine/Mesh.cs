// Stand-in for UnityEngine.Mesh (Unity engine): keeps its texture coordinates.
namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector2[] uvs = new Vector2[0];

		// A copy, as Unity returns.
		public Vector2[] uv
		{
			get { return (Vector2[])uvs.Clone(); }
			set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}
	}
}
