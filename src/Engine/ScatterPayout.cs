using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Pays Count of its symbols anywhere in the visible window, on a payline or not.
	/// </summary>
	public class ScatterPayout : Payout
	{
		public ScatterPayout(List<Symbol> symbols) : base(symbols)
		{
		}
	}
}
