// Stand-in for UnityEngine.GUI (Unity engine): immediate-mode drawing; values kept, nothing drawn.
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawTexture(Rect position, Texture image)
		{
		}
	}
}
