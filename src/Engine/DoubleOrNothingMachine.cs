using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Double or nothing: a card is drawn; the player doubles his winnings if he named its colour and
	/// quadruples them if he named its suit, else loses them. The experiment "DON" picks the odds: 1 makes a
	/// game's first bet likelier to win, 2 lets nobody lose more than three bets in a row (4 hides the game).
	/// </summary>
	public class DoubleOrNothingMachine : BonusMachine
	{
		public const double ColorChance = 0.5;
		public const double SuitChance = 0.25;
		public const double FirstBetBonus = 0.1;
		public const int LongestLossStreak = 3;

		private static readonly DoubleOrNothingCard[] Suits =
		{
			DoubleOrNothingCard.Club, DoubleOrNothingCard.Spade, DoubleOrNothingCard.Heart, DoubleOrNothingCard.Diamond
		};

		public DoubleOrNothingMachine()
			: this(null)
		{
		}

		public DoubleOrNothingMachine(Random random)
			: base(new BonusBaseConfig { Type = "DoubleOrNothing", Name = "DoubleOrNothing" }, random)
		{
		}

		public static DoubleOrNothingColor ColorOf(DoubleOrNothingCard card)
		{
			switch (card)
			{
				case DoubleOrNothingCard.Heart:
				case DoubleOrNothingCard.Diamond:
					return DoubleOrNothingColor.Red;
				case DoubleOrNothingCard.Club:
				case DoubleOrNothingCard.Spade:
					return DoubleOrNothingColor.Black;
				default:
					return DoubleOrNothingColor.None;
			}
		}

		/// <summary>Bets the current winnings on a colour; newWinnings gets twice them, or 0.</summary>
		public DoubleOrNothingCard Double(DoubleOrNothingData data, DoubleOrNothingColor pick, double current, double bet, bool firstBet, int donVariant, out double newWinnings)
		{
			bool won = Wins(data, ColorChance, firstBet, donVariant);
			List<DoubleOrNothingCard> cards = new List<DoubleOrNothingCard>();
			foreach (DoubleOrNothingCard suit in Suits)
			{
				if ((ColorOf(suit) == pick) == won)
				{
					cards.Add(suit);
				}
			}

			DoubleOrNothingCard card = Pick(cards);
			newWinnings = won ? current * 2 : 0;
			Record(data, card, won);
			return card;
		}

		/// <summary>Bets the current winnings on a suit; newWinnings gets four times them, or 0.</summary>
		public DoubleOrNothingCard Quad(DoubleOrNothingData data, DoubleOrNothingCard suitPick, double current, double bet, bool firstBet, int donVariant, out double newWinnings)
		{
			bool won = Wins(data, SuitChance, firstBet, donVariant);
			List<DoubleOrNothingCard> cards = new List<DoubleOrNothingCard>();
			foreach (DoubleOrNothingCard suit in Suits)
			{
				if ((suit == suitPick) == won)
				{
					cards.Add(suit);
				}
			}

			DoubleOrNothingCard card = Pick(cards);
			newWinnings = won ? current * 4 : 0;
			Record(data, card, won);
			return card;
		}

		private DoubleOrNothingCard Pick(List<DoubleOrNothingCard> cards)
		{
			return cards.Count > 0 ? cards[Random.Next(cards.Count)] : Suits[Random.Next(Suits.Length)];
		}

		private bool Wins(DoubleOrNothingData data, double chance, bool firstBet, int donVariant)
		{
			if (donVariant == 2 && data != null && data.LossStreak >= LongestLossStreak)
			{
				return true;
			}
			if (donVariant == 1 && firstBet)
			{
				chance += FirstBetBonus;
			}
			return Random.NextDouble() < chance;
		}

		private static void Record(DoubleOrNothingData data, DoubleOrNothingCard card, bool won)
		{
			if (data != null)
			{
				data.RecordBet(card, won);
			}
		}
	}
}
