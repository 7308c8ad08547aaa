using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Pays for each of its symbols in the visible window on its own (the experience symbol).
	/// </summary>
	public class IndependantScatterPayout : Payout
	{
		public IndependantScatterPayout(List<Symbol> symbols) : base(symbols)
		{
		}
	}
}
