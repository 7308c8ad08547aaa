// Stand-in for UnityEngine.MeshFilter (Unity engine): holds a mesh; by default a sprite's quad (4 texture coordinates).
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		Mesh mesh;

		public Mesh sharedMesh
		{
			get
			{
				if (mesh == null)
				{
					mesh = new Mesh { uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) } };
				}
				return mesh;
			}
			set { mesh = value; }
		}
	}
}
