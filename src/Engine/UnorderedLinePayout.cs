using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Pays Count of its symbols anywhere along a payline.
	/// </summary>
	public class UnorderedLinePayout : Payout
	{
		public UnorderedLinePayout(List<Symbol> symbols) : base(symbols)
		{
		}

		/// <summary>The reels holding the payout's symbols on the line, or null when there are too few.</summary>
		public List<int> Match(IList<Symbol> line)
		{
			if (Count <= 0)
			{
				return null;
			}

			List<int> matched = new List<int>();
			for (int reel = 0; reel < line.Count; reel++)
			{
				if (IsMatch(line[reel]))
				{
					matched.Add(reel);
				}
			}
			return matched.Count >= Count ? matched : null;
		}
	}
}
