using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A player's double-or-nothing history: the cards last drawn, his bets won and lost, his losing streak,
	/// and the net he made at it on each machine whose tournament he was playing.
	/// </summary>
	public class DoubleOrNothingData
	{
		public const int HistoryLength = 20;

		public DoubleOrNothingData()
		{
			RecentCards = new List<DoubleOrNothingCard>();
			TournamentNet = new Dictionary<string, double>();
		}

		public List<DoubleOrNothingCard> RecentCards { get; set; }

		public int BetsWon { get; set; }

		public int BetsLost { get; set; }

		/// <summary>Bets lost in a row, up to the last one.</summary>
		public int LossStreak { get; set; }

		/// <summary>Net credits won (lost when negative) at double or nothing during each machine's tournament.</summary>
		public Dictionary<string, double> TournamentNet { get; set; }

		/// <summary>Keeps a bet's card and outcome.</summary>
		public void RecordBet(DoubleOrNothingCard card, bool won)
		{
			if (RecentCards == null)
			{
				RecentCards = new List<DoubleOrNothingCard>();
			}
			RecentCards.Add(card);
			if (RecentCards.Count > HistoryLength)
			{
				RecentCards.RemoveAt(0);
			}

			if (won)
			{
				BetsWon++;
				LossStreak = 0;
			}
			else
			{
				BetsLost++;
				LossStreak++;
			}
		}

		public void RecordTournamentNet(string machine, double net)
		{
			if (TournamentNet == null)
			{
				TournamentNet = new Dictionary<string, double>();
			}
			double total;
			TournamentNet.TryGetValue(machine, out total);
			TournamentNet[machine] = total + net;
		}
	}
}
