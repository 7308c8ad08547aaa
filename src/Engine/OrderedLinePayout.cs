using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Pays Count of its symbols in a row along a payline from the first reel; wilds stand in.
	/// </summary>
	public class OrderedLinePayout : Payout
	{
		public OrderedLinePayout(List<Symbol> symbols) : base(symbols)
		{
		}

		/// <summary>The reels (from the first) the payout takes on the line, or null when it doesn't pay.</summary>
		public List<int> Match(IList<Symbol> line)
		{
			if (Count <= 0 || Count > line.Count)
			{
				return null;
			}

			bool wilds = AcceptsWild;
			List<int> matched = new List<int>();
			for (int reel = 0; reel < Count; reel++)
			{
				Symbol symbol = line[reel];
				if (!IsMatch(symbol) && !(wilds && symbol.IsWild))
				{
					return null;
				}
				matched.Add(reel);
			}
			return matched;
		}
	}
}
