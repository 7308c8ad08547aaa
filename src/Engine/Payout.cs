using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A row of the pay table: Count of the payout's symbols pay Amount of RewardType. Credits and
	/// experience are paid per credit bet; other rewards (Bonus, FreeSpin, ...) are counted as they are.
	/// </summary>
	public class Payout
	{
		public const string BonusReward = "Bonus";
		public const string FreeSpinReward = "FreeSpin";
		public const string ExpReward = "Exp";

		private readonly List<Symbol> matchingSymbols;

		public Payout() : this(new List<Symbol>())
		{
		}

		public Payout(List<Symbol> symbols)
		{
			matchingSymbols = symbols ?? new List<Symbol>();
			RewardType = Resource.CreditsType;
			ScalesWithBet = true;
		}

		/// <summary>Symbols matched: along a line, from the first reel, or anywhere for a scatter.</summary>
		public int Count { get; set; }

		public double Amount { get; set; }

		/// <summary>"Credits", "Exp", "Bonus", "FreeSpin", "BonusFragment...", or any resource name.</summary>
		public string RewardType { get; set; }

		/// <summary>Whether Amount is paid per credit bet.</summary>
		public bool ScalesWithBet { get; set; }

		/// <summary>The payout's symbol (the first when it accepts several).</summary>
		public Symbol Symbol
		{
			get { return matchingSymbols.Count > 0 ? matchingSymbols[0] : null; }
		}

		public bool IsCredits
		{
			get { return RewardType == Resource.CreditsType; }
		}

		/// <summary>
		/// What the payout is worth at a bet: a spin of bet costs bet * user.BetMultiplier credits.
		/// </summary>
		public Resource GetScaledPayout(double bet, User user, double multiplier = 1)
		{
			double count = Amount * multiplier;
			if (ScalesWithBet)
			{
				count *= bet * (user != null ? user.BetMultiplier : 1);
			}
			return new Resource { Name = RewardType, Count = count };
		}

		public IEnumerable<Symbol> GetMatchingSymbols()
		{
			return matchingSymbols;
		}

		/// <summary>Whether the symbol is one of the payout's own (wilds not counted).</summary>
		public bool IsMatch(Symbol symbol)
		{
			if (symbol == null)
			{
				return false;
			}
			foreach (Symbol candidate in matchingSymbols)
			{
				if (candidate.Name == symbol.Name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Whether a wild stands in for the payout's symbols: only for standard symbols.</summary>
		public bool AcceptsWild
		{
			get
			{
				if (matchingSymbols.Count == 0)
				{
					return false;
				}
				foreach (Symbol candidate in matchingSymbols)
				{
					if (candidate.Type != Symbol.StandardType)
					{
						return false;
					}
				}
				return true;
			}
		}

		public override string ToString()
		{
			List<string> names = matchingSymbols.ConvertAll(s => s.Name);
			return Count + " x " + (names.Count > 0 ? string.Join("/", names.ToArray()) : "-") + " = " + Amount + " " + RewardType;
		}
	}
}
