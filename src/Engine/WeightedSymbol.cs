namespace Engine
{
	/// <summary>
	/// One stop of a reel strip: its symbol and how likely the reel is to stop with it on the top row.
	/// </summary>
	public class WeightedSymbol
	{
		public Symbol Symbol { get; set; }
		public double Weight { get; set; }

		/// <summary>Which piece (1-based) of a symbol spanning several stops this is; 0 for a whole symbol.</summary>
		public int SubPiecePosition { get; set; }

		public int TotalPieces { get; set; }
	}
}
