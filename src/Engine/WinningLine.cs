using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A payline that pays: the line and the symbols on it that make the win.
	/// </summary>
	public class WinningLine : Winning
	{
		public WinningLine()
		{
			Symbols = new List<SymbolWithPosition>();
		}

		public Payline Payline { get; set; }

		public List<SymbolWithPosition> Symbols { get; set; }
	}
}
