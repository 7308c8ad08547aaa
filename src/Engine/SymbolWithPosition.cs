namespace Engine
{
	/// <summary>
	/// A symbol in the visible window: x is the reel, y the row from the top.
	/// </summary>
	public class SymbolWithPosition
	{
		public int x;
		public int y;

		public Symbol Symbol { get; set; }
	}
}
