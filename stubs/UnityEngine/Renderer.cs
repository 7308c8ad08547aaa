// Stand-in for UnityEngine.Renderer (Unity engine): holds its material, draws nothing.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material instance;

		// This renderer's own material (made on first use), as Unity instantiates it.
		public Material material
		{
			get
			{
				if (instance == null)
				{
					instance = new Material();
				}
				return instance;
			}
			set { instance = value; }
		}
	}
}
