using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// Deal or no deal: the banker makes up to NumPicks offers; the player takes one or passes, and must take
	/// the last.
	/// </summary>
	public class DealNoDealBonusMachine : BonusMachine
	{
		public DealNoDealBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public DealNoDealBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			return Credits(2, 4, 6, 10, 15, 20, 40);
		}

		/// <summary>The banker's next offer at the stake.</summary>
		public double GetNextOffer(double bet)
		{
			return Pay(Draw(Prizes), bet).Count;
		}

		public double MinOffer(double bet)
		{
			return Math.Round(Prizes.Min(p => p.Value) * bet);
		}

		public double MaxOffer(double bet)
		{
			return Math.Round(Prizes.Max(p => p.Value) * bet);
		}
	}
}
