using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Scatter symbols that pay together, wherever they landed.
	/// </summary>
	public class WinningScatter : Winning
	{
		public WinningScatter()
		{
			Symbols = new List<SymbolWithPosition>();
		}

		public List<SymbolWithPosition> Symbols { get; set; }

		public IEnumerable<Point2> Matches
		{
			get
			{
				foreach (SymbolWithPosition symbol in Symbols)
				{
					yield return new Point2(symbol.x, symbol.y);
				}
			}
		}
	}
}
