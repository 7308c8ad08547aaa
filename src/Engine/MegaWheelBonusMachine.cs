using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// The mega wheel: one spin stops at a slice drawn by weight; credit slices pay their value times the bet,
	/// jackpot slices the machine's progressive jackpot (their value times the bet where it has none).
	/// </summary>
	public class MegaWheelBonusMachine : BonusMachine
	{
		public MegaWheelBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public MegaWheelBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			List<BonusPrize> prizes = Credits(5, 10, 15, 20, 25, 50, 75, 100);
			prizes.Add(new BonusPrize { Value = 200, Weight = 1, Jackpot = "MiniJackpot", Label = "MINI" });
			prizes.Add(new BonusPrize { Value = 500, Weight = 0.5, Jackpot = "MajorJackpot", Label = "MAJOR" });
			prizes.Add(new BonusPrize { Value = 1000, Weight = 0.1, Jackpot = "GrandJackpot", Label = "GRAND" });
			return prizes;
		}

		/// <summary>
		/// Spins the wheel: index gets the slice, jackpot the jackpot it wins (empty for none). forceJackpot
		/// draws among the jackpot slices only.
		/// </summary>
		public Resource GetResult(double bet, ref int index, ref string jackpot, User user, bool forceJackpot)
		{
			List<BonusPrize> prizes = Prizes;
			List<BonusPrize> allowed = prizes;
			if (forceJackpot && prizes.Exists(p => !string.IsNullOrEmpty(p.Jackpot)))
			{
				allowed = prizes.Where(p => !string.IsNullOrEmpty(p.Jackpot)).ToList();
			}

			BonusPrize prize = Draw(allowed);
			index = prizes.IndexOf(prize);
			jackpot = prize.Jackpot ?? string.Empty;
			return new Resource { Name = Resource.CreditsType, Count = SliceWin(prize, bet, user) };
		}

		/// <summary>What each slice pays at the bet; jackpot slices show their value where the machine has no jackpot.</summary>
		public List<double> GetPayouts(double bet)
		{
			return Prizes.Select(p => Math.Round(p.Value * bet)).ToList();
		}

		private double SliceWin(BonusPrize prize, double bet, User user)
		{
			if (!string.IsNullOrEmpty(prize.Jackpot) && user != null)
			{
				double jackpot = user.GetJackpot(Config.Name, prize.Jackpot, 0);
				if (jackpot > 0)
				{
					return jackpot;
				}
			}
			return Math.Round(prize.Value * bet);
		}
	}
}
