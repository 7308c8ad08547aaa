namespace Engine
{
	/// <summary>
	/// A card of a find-pair board: its art and what it pays.
	/// </summary>
	public class GraphicAndResource : Resource
	{
		public string Graphic { get; set; }
	}
}
