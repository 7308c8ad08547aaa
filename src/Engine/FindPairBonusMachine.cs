using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// Find a pair: every prize lies face down twice on the board; the player turns cards until two match and
	/// wins what the pair pays. The cards he turns are drawn before the first one.
	/// </summary>
	public class FindPairBonusMachine : BonusMachine
	{
		public FindPairBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public FindPairBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			List<BonusPrize> prizes = Credits(2, 3, 5, 10, 20, 50);
			for (int i = 0; i < prizes.Count; i++)
			{
				prizes[i].Graphic = "card_" + (i + 1);
			}
			return prizes;
		}

		/// <summary>Cards on the board: two of each prize.</summary>
		public int CardCount
		{
			get { return Prizes.Count * 2; }
		}

		/// <summary>
		/// The cards the player turns, in order: all different until the last, which matches one turned before
		/// and is the prize. nonWins gets the cards left face down, in board order.
		/// </summary>
		public Queue<GraphicAndResource> BuildWinnings(double stake, out Queue<GraphicAndResource> nonWins)
		{
			List<BonusPrize> prizes = Prizes;
			int winner = DrawIndex(prizes);

			List<int> others = Shuffle(Enumerable.Range(0, prizes.Count).Where(i => i != winner));
			int misses = Random.Next(others.Count + 1);
			List<int> turned = others.Take(misses).ToList();
			turned.Insert(Random.Next(turned.Count + 1), winner);
			turned.Add(winner);

			Queue<GraphicAndResource> wins = new Queue<GraphicAndResource>();
			foreach (int i in turned)
			{
				wins.Enqueue(Card(prizes, i, stake));
			}

			List<int> left = new List<int>();
			for (int i = 0; i < prizes.Count; i++)
			{
				int shown = turned.Count(t => t == i);
				for (int n = shown; n < 2; n++)
				{
					left.Add(i);
				}
			}

			nonWins = new Queue<GraphicAndResource>();
			foreach (int i in Shuffle(left))
			{
				nonWins.Enqueue(Card(prizes, i, stake));
			}
			return wins;
		}

		private static GraphicAndResource Card(List<BonusPrize> prizes, int index, double stake)
		{
			BonusPrize prize = prizes[index];
			Resource pay = Pay(prize, stake);
			return new GraphicAndResource
			{
				Name = pay.Name,
				Count = pay.Count,
				Graphic = string.IsNullOrEmpty(prize.Graphic) ? "card_" + (index + 1) : prize.Graphic
			};
		}
	}
}
