using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// Hi-Lo: the player guesses whether the next card (2 to 14, ace high) is higher or lower, climbing a
	/// ladder of rewards until a guess is wrong. The run is drawn when its first card is: how many guesses
	/// come out right, the Nth prize of the config weighing a run of N right guesses and paying for it.
	/// </summary>
	public class HiLoBonusMachine : BonusMachine
	{
		public const int LowestCard = 2;
		public const int HighestCard = 14;

		private int rightGuesses;

		public HiLoBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public HiLoBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		protected override List<BonusPrize> DefaultPrizes()
		{
			return new List<BonusPrize>
			{
				new BonusPrize { Value = 1, Weight = 20 },
				new BonusPrize { Value = 2, Weight = 30 },
				new BonusPrize { Value = 4, Weight = 25 },
				new BonusPrize { Value = 8, Weight = 15 },
				new BonusPrize { Value = 15, Weight = 7 },
				new BonusPrize { Value = 30, Weight = 3 }
			};
		}

		/// <summary>The reward for each number of right guesses, from none to the top of the ladder.</summary>
		public List<double> GetRewards(double bet)
		{
			return Prizes.Select(p => Pay(p, bet).Count).ToList();
		}

		public double GetReward(int stepsWon, double bet)
		{
			List<BonusPrize> prizes = Prizes;
			int step = Math.Max(0, Math.Min(stepsWon, prizes.Count - 1));
			return Pay(prizes[step], bet).Count;
		}

		/// <summary>Guesses in the run drawn by the last free roll: the right ones and the wrong one that ends it.</summary>
		public int GetTotalPicks()
		{
			return rightGuesses + 1;
		}

		/// <summary>
		/// Draws the card after current for the guess; whether the guess was right. A free roll starts a new run.
		/// </summary>
		public bool GetNextValue(int current, HiLoChoice choice, HiLoNextFilter filter, out int next)
		{
			switch (filter)
			{
				case HiLoNextFilter.FreeRoll:
					rightGuesses = Math.Max(0, DrawIndex(Prizes));
					next = rightGuesses == 0 ? Card(LowestCard + 1, HighestCard - 1) : Card(LowestCard, HighestCard);
					return true;

				case HiLoNextFilter.Good:
					next = Right(current, choice, false);
					return true;

				case HiLoNextFilter.StartGood:
					next = Right(current, choice, true);
					return true;

				default:
					next = Wrong(current, choice);
					return false;
			}
		}

		private int Right(int current, HiLoChoice choice, bool leaveRoom)
		{
			int low = choice == HiLoChoice.Low ? LowestCard : current + 1;
			int high = choice == HiLoChoice.Low ? current - 1 : HighestCard;
			if (choice == HiLoChoice.Tie)
			{
				return current;
			}
			if (leaveRoom && high - low >= 2)
			{
				low = Math.Max(low, LowestCard + 1);
				high = Math.Min(high, HighestCard - 1);
			}
			if (low > high)
			{
				return current;
			}
			return Card(low, high);
		}

		private int Wrong(int current, HiLoChoice choice)
		{
			if (choice == HiLoChoice.High)
			{
				return current > LowestCard ? Card(LowestCard, current - 1) : current;
			}
			if (choice == HiLoChoice.Low)
			{
				return current < HighestCard ? Card(current + 1, HighestCard) : current;
			}
			return current > LowestCard ? Card(LowestCard, current - 1) : Card(current + 1, HighestCard);
		}

		private int Card(int low, int high)
		{
			return low + Random.Next(high - low + 1);
		}
	}
}
