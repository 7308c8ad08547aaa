using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Pachinko: the player drops Balls balls; each falls into a pocket drawn by weight and pays its prize.
	/// </summary>
	public class PachinkoBonusMachine : BonusMachine
	{
		public PachinkoBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public PachinkoBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			return new List<BonusPrize>
			{
				new BonusPrize { Value = 1, Weight = 30 },
				new BonusPrize { Value = 5, Weight = 10 },
				new BonusPrize { Value = 2, Weight = 25 },
				new BonusPrize { Value = 20, Weight = 2 },
				new BonusPrize { Value = 2, Weight = 25 },
				new BonusPrize { Value = 5, Weight = 10 },
				new BonusPrize { Value = 1, Weight = 30 }
			};
		}

		public int GetBallCount()
		{
			return Math.Max(1, Config.Balls);
		}

		/// <summary>Drops one ball at the stake.</summary>
		public PachinkoReward DropBall(double stake)
		{
			List<BonusPrize> pockets = Prizes;
			int pocket = DrawIndex(pockets);
			return new PachinkoReward { Pocket = pocket, Reward = Pay(pockets[pocket], stake) };
		}
	}
}
