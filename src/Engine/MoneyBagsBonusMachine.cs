using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Money bags: the player opens bags one at a time, up to NumPicks, and keeps the prize of the bag he stops
	/// at (the last one when he opens them all). A bag holds a whole multiple of the bet.
	/// </summary>
	public class MoneyBagsBonusMachine : BonusMachine
	{
		public MoneyBagsBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public MoneyBagsBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			return Credits(2, 3, 5, 8, 10, 15, 25);
		}

		/// <summary>The prize of the next bag, in times the bet.</summary>
		public int GetNextOffer()
		{
			BonusPrize prize = Draw(Prizes);
			return prize == null ? 0 : (int)Math.Round(prize.Value);
		}
	}
}
