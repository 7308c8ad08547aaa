namespace Engine
{
	/// <summary>
	/// One symbol that pays on its own where it landed.
	/// </summary>
	public class WinningIndependantScatter : Winning
	{
		public Point2 Pos { get; set; }
	}
}
