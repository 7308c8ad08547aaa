// Stand-in for UnityEngine.GUIText (Unity engine): keeps its text and material, shows nothing.
namespace UnityEngine
{
	public class GUIText : Behaviour
	{
		Material textMaterial;

		public string text { get; set; } = "";

		public Material material
		{
			get
			{
				if (textMaterial == null)
				{
					textMaterial = new Material();
				}
				return textMaterial;
			}
			set { textMaterial = value; }
		}
	}
}
