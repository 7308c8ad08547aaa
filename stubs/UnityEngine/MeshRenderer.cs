// Stand-in for UnityEngine.MeshRenderer (Unity engine): the renderer of a mesh, draws nothing.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
