using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// The maths of a bonus game: draws its outcomes from the prizes of the machine's bonus config with the
	/// bonus machine's own random source. The bonus states pick their first state by the concrete type.
	/// </summary>
	public class BonusMachine
	{
		protected BonusMachine(BonusBaseConfig config, Random random)
		{
			Config = config ?? new BonusBaseConfig();
			Random = random ?? new Random();
		}

		public BonusBaseConfig Config { get; private set; }

		protected Random Random { get; private set; }

		/// <summary>The config's prizes, or the game's own when the config lists none.</summary>
		public List<BonusPrize> Prizes
		{
			get { return Config.Prizes != null && Config.Prizes.Count > 0 ? Config.Prizes : DefaultPrizes(); }
		}

		protected virtual List<BonusPrize> DefaultPrizes()
		{
			return Credits(1, 2, 3, 5, 10);
		}

		/// <summary>Credit prizes of these values, the smaller ones drawn more often.</summary>
		protected static List<BonusPrize> Credits(params double[] values)
		{
			List<BonusPrize> prizes = new List<BonusPrize>();
			for (int i = 0; i < values.Length; i++)
			{
				prizes.Add(new BonusPrize { Value = values[i], Weight = values.Length - i });
			}
			return prizes;
		}

		/// <summary>The index of a prize drawn by weight.</summary>
		protected int DrawIndex(IList<BonusPrize> prizes)
		{
			if (prizes == null || prizes.Count == 0)
			{
				return -1;
			}

			double total = prizes.Sum(p => Math.Max(0, p.Weight));
			if (total <= 0)
			{
				return Random.Next(prizes.Count);
			}

			double roll = Random.NextDouble() * total;
			for (int i = 0; i < prizes.Count; i++)
			{
				roll -= Math.Max(0, prizes[i].Weight);
				if (roll < 0)
				{
					return i;
				}
			}
			return prizes.Count - 1;
		}

		protected BonusPrize Draw(IList<BonusPrize> prizes)
		{
			int index = DrawIndex(prizes);
			return index < 0 ? null : prizes[index];
		}

		/// <summary>What a prize pays at the stake: credits scale with it, other resources are counts.</summary>
		public static Resource Pay(BonusPrize prize, double stake)
		{
			if (prize == null)
			{
				return new Resource { Name = Resource.CreditsType, Count = 0 };
			}
			if (!string.IsNullOrEmpty(prize.Jackpot))
			{
				return new Resource { Name = prize.Jackpot, Count = 1 };
			}
			if (prize.Resource == Resource.CreditsType)
			{
				return new Resource { Name = Resource.CreditsType, Count = Math.Round(prize.Value * stake) };
			}
			return new Resource { Name = prize.Resource, Count = prize.Value };
		}

		/// <summary>The list in random order.</summary>
		protected List<T> Shuffle<T>(IEnumerable<T> items)
		{
			List<T> list = items.ToList();
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = Random.Next(i + 1);
				T swap = list[i];
				list[i] = list[j];
				list[j] = swap;
			}
			return list;
		}
	}
}
