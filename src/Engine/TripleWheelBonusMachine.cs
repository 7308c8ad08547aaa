using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// The triple wheel: three wheels spin together. The first pays its value times the bet, the others
	/// multiply it; a jackpot slice on any wheel wins the machine's progressive jackpot instead.
	/// </summary>
	public class TripleWheelBonusMachine : BonusMachine
	{
		public TripleWheelBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public TripleWheelBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		/// <summary>The wheels of the config, or credits, multiplier and jackpot wheels by default.</summary>
		public List<List<BonusPrize>> Wheels
		{
			get
			{
				List<List<BonusPrize>> wheels = Config.Wheels != null ? Config.Wheels.Where(w => w.Count > 0).ToList() : new List<List<BonusPrize>>();
				if (wheels.Count > 0)
				{
					return wheels;
				}
				return new List<List<BonusPrize>>
				{
					Prizes,
					Credits(1, 2, 3, 5),
					new List<BonusPrize>
					{
						new BonusPrize { Value = 1, Weight = 60, Label = "x1" },
						new BonusPrize { Value = 2, Weight = 30, Label = "x2" },
						new BonusPrize { Value = 1, Weight = 3, Jackpot = "MiniJackpot", Label = "MINI" },
						new BonusPrize { Value = 1, Weight = 1, Jackpot = "MajorJackpot", Label = "MAJOR" },
						new BonusPrize { Value = 1, Weight = 0.2, Jackpot = "GrandJackpot", Label = "GRAND" }
					}
				};
			}
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			return Credits(5, 10, 15, 25, 50, 100);
		}

		/// <summary>Spins the three wheels; forceJackpot makes the last wheel stop at a jackpot where it has one.</summary>
		public TripleWheelResult GetResult(double bet, User user, bool forceJackpot)
		{
			TripleWheelResult result = new TripleWheelResult { Bet = bet };
			List<List<BonusPrize>> wheels = Wheels;
			double credits = 0;

			for (int w = 0; w < wheels.Count; w++)
			{
				List<BonusPrize> wheel = wheels[w];
				List<BonusPrize> allowed = wheel;
				if (forceJackpot && w == wheels.Count - 1 && wheel.Exists(p => !string.IsNullOrEmpty(p.Jackpot)))
				{
					allowed = wheel.Where(p => !string.IsNullOrEmpty(p.Jackpot)).ToList();
				}

				BonusPrize prize = Draw(allowed);
				result.Indexes.Add(wheel.IndexOf(prize));

				if (!string.IsNullOrEmpty(prize.Jackpot) && string.IsNullOrEmpty(result.JackpotType))
				{
					result.JackpotType = prize.Jackpot;
					result.JackpotAmount = user != null ? user.GetJackpot(Config.Name, prize.Jackpot, 0) : 0;
				}

				credits = w == 0 ? prize.Value * bet : credits * Math.Max(1, prize.Value);
			}

			result.Credits = Math.Round(credits);
			return result;
		}

		/// <summary>What the spin pays: the jackpot when one was won (and the machine has it), else the credits.</summary>
		public Resource CalculateWins(TripleWheelResult result)
		{
			double amount = result.JackpotAmount > 0 ? result.JackpotAmount : result.Credits;
			return new Resource { Name = Resource.CreditsType, Count = amount };
		}
	}
}
