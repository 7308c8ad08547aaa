using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// A prize wheel: each spin stops at a slice drawn by weight; a spin-again slice gives another spin, up to
	/// MaxSpins. A slice pays its value times the bet.
	/// </summary>
	public class WheelBonusMachine : BonusMachine
	{
		public WheelBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public WheelBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			List<BonusPrize> prizes = Credits(2, 5, 3, 10, 4, 20, 6, 50);
			prizes.Add(new BonusPrize { Value = 0, Weight = 3, Label = "SPIN AGAIN", SpinAgain = true });
			return prizes;
		}

		/// <summary>The spins of the game, in order; the stake only decides the bet the wins are shown at.</summary>
		public Queue<WheelResult> GetResults(double stake)
		{
			List<BonusPrize> prizes = Prizes;
			Queue<WheelResult> results = new Queue<WheelResult>();
			int maxSpins = Math.Max(1, Config.MaxSpins);

			for (int spin = 0; spin < maxSpins; spin++)
			{
				List<BonusPrize> allowed = spin == maxSpins - 1 ? prizes.Where(p => !p.SpinAgain).ToList() : prizes;
				BonusPrize prize = Draw(allowed.Count > 0 ? allowed : prizes);
				WheelResult result = new WheelResult
				{
					Index = prizes.IndexOf(prize),
					Winning = prize.SpinAgain ? 0 : prize.Value,
					SpinAgain = prize.SpinAgain
				};
				results.Enqueue(result);
				if (!result.SpinAgain)
				{
					break;
				}
			}
			return results;
		}

		public List<WheelPosition> GetPositions()
		{
			return Prizes.Select(p => new WheelPosition { Label = p.Label, Value = p.Value, SpinAgain = p.SpinAgain }).ToList();
		}
	}
}
