using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// One outcome of a single-line machine and how likely it is: a row of the pay table (its symbols
	/// and count), or a loss. A spin first draws its outcome by weight, then reels that show it.
	/// </summary>
	public class PayoutConfig
	{
		public PayoutConfig()
		{
			Symbols = new List<string>();
		}

		/// <summary>Names of the payout's symbols, as the pay table lists them.</summary>
		public List<string> Symbols { get; set; }

		public int Count { get; set; }

		/// <summary>Reward type of the payout; null for any.</summary>
		public string RewardType { get; set; }

		public double Weight { get; set; }

		/// <summary>Whether the outcome is a spin that pays nothing.</summary>
		public bool IsLoss { get; set; }

		/// <summary>The pay-table row this outcome stands for; null for a loss or when the table has none.</summary>
		public Payout FindPayout(List<Payout> payouts)
		{
			if (IsLoss || payouts == null)
			{
				return null;
			}

			foreach (Payout payout in payouts)
			{
				if (payout.Count != Count || (RewardType != null && payout.RewardType != RewardType))
				{
					continue;
				}

				List<string> names = new List<Symbol>(payout.GetMatchingSymbols()).ConvertAll(s => s.Name);
				if (names.Count == Symbols.Count && names.TrueForAll(n => Symbols.Contains(n)))
				{
					return payout;
				}
			}
			return null;
		}
	}
}
