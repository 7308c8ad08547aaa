using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// Pyramid progressive: the player climbs Rows rows, from the widest at the bottom, picking a tile in each.
	/// A MoveUp tile takes him a row higher, a credit tile ends the game; the top row holds the progressive
	/// jackpots (MiniJackpot, MajorJackpot, GrandJackpot).
	/// </summary>
	public class PyramidProgressiveMachine : BonusMachine
	{
		public const string MoveUpResource = "MoveUp";

		public PyramidProgressiveMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public PyramidProgressiveMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			List<BonusPrize> prizes = Credits(2, 3, 5, 10);
			prizes.Add(new BonusPrize { Value = 1, Weight = 6, Resource = MoveUpResource, Label = "UP" });
			prizes.Add(new BonusPrize { Weight = 70, Jackpot = "MiniJackpot" });
			prizes.Add(new BonusPrize { Weight = 25, Jackpot = "MajorJackpot" });
			prizes.Add(new BonusPrize { Weight = 5, Jackpot = "GrandJackpot" });
			return prizes;
		}

		public int RowCount
		{
			get { return Math.Max(1, Config.Rows); }
		}

		/// <summary>Tiles in a row, 0 being the bottom one.</summary>
		public int TilesInRow(int row)
		{
			return RowCount + 1 - row;
		}

		/// <summary>
		/// What the player's picks reveal, from the bottom row up: MoveUp tiles, then the credits or jackpot
		/// that end the game. resultOrder gets the other tiles of each row he picked in, row by row.
		/// </summary>
		public Queue<Resource> BuildWinnings(User user, double stake, out Queue<Resource> resultOrder)
		{
			Queue<Resource> winnings = new Queue<Resource>();
			resultOrder = new Queue<Resource>();

			for (int row = 0; row < RowCount; row++)
			{
				List<BonusPrize> pool = RowPrizes(row);
				BonusPrize pick = Draw(pool);
				winnings.Enqueue(Pay(pick, stake));
				for (int i = 1; i < TilesInRow(row); i++)
				{
					resultOrder.Enqueue(Pay(Draw(pool), stake));
				}
				if (pick.Resource != MoveUpResource || !string.IsNullOrEmpty(pick.Jackpot))
				{
					break;
				}
			}
			return winnings;
		}

		private List<BonusPrize> RowPrizes(int row)
		{
			List<BonusPrize> prizes = Prizes;
			List<BonusPrize> pool;
			if (row == RowCount - 1)
			{
				pool = prizes.Where(p => !string.IsNullOrEmpty(p.Jackpot)).ToList();
			}
			else
			{
				pool = prizes.Where(p => string.IsNullOrEmpty(p.Jackpot)).ToList();
			}
			return pool.Count > 0 ? pool : prizes.Where(p => p.Resource != MoveUpResource).ToList();
		}
	}
}
