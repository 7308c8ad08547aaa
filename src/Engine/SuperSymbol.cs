namespace Engine
{
	/// <summary>
	/// A giant symbol the machine can show, Size reels wide and Size rows high.
	/// </summary>
	public class SuperSymbol
	{
		public Symbol Symbol { get; set; }
		public int Size { get; set; }
	}
}
