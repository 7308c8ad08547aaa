using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// A timed tournament of one bet bracket: the player's run against earlier runs of other players,
	/// replayed over the same time. The prize pool fills with the entrants' bets as the time runs and
	/// is shared by the best three.
	/// </summary>
	public class Tournament
	{
		/// <summary>How long after its end a tournament is still shown and settled beside its machine.</summary>
		public static readonly TimeSpan ExpiryDelay = TimeSpan.FromSeconds(30);

		/// <summary>The share of the prize pool won by each place, best first.</summary>
		public static readonly double[] RewardShares = new double[] { 0.5, 0.3, 0.2 };

		public Tournament()
		{
			UserRecording = new List<TournamentDataPoint>();
			Opponents = new List<TournamentEntrant>();
		}

		public double UserCurrentScore { get; set; }
		public double UserTotalBet { get; set; }
		public int UserSpinCount { get; set; }
		public int UserLevelAtTournamentStart { get; set; }
		public bool HasWonOneSpin { get; set; }
		public List<TournamentDataPoint> UserRecording { get; set; }

		/// <summary>What the opponents bet over their whole runs.</summary>
		public double TotalRewardPool { get; set; }

		/// <summary>The prize pool as of the last step or spin.</summary>
		public double CurrentRewardPool { get; set; }

		public TimeSpan Duration { get; set; }

		/// <summary>UTC.</summary>
		public DateTime StartTime { get; set; }

		/// <summary>Best first, as of the last step.</summary>
		public List<TournamentEntrant> Opponents { get; set; }

		public bool RewardGranted { get; set; }
		public bool TurnCompleted { get; set; }

		public DateTime GetEndTime()
		{
			return StartTime + Duration;
		}

		public bool HasStarted(DateTime now)
		{
			return now >= StartTime;
		}

		public bool IsFinished(DateTime now)
		{
			return now >= GetEndTime();
		}

		public bool HasExpired(DateTime now)
		{
			return now >= GetEndTime() + ExpiryDelay;
		}

		/// <summary>Time played, from nothing before the start to the whole duration after the end.</summary>
		public TimeSpan GetElapsed(DateTime now)
		{
			TimeSpan elapsed = now - StartTime;
			if (elapsed < TimeSpan.Zero)
			{
				return TimeSpan.Zero;
			}
			return elapsed > Duration ? Duration : elapsed;
		}

		/// <summary>Replays the opponents up to now and ranks them.</summary>
		public void Step(DateTime now)
		{
			TimeSpan elapsed = GetElapsed(now);
			if (Opponents == null)
			{
				Opponents = new List<TournamentEntrant>();
			}
			foreach (TournamentEntrant entrant in Opponents)
			{
				entrant.CurrentScore = entrant.ScoreAt(elapsed);
			}
			Opponents = Opponents.OrderByDescending(entrant => entrant.CurrentScore).ToList();
			UpdateRewardPool(now);
		}

		/// <summary>Adds a spin of the player while the tournament runs; wins raise his score.</summary>
		public void RecordSpin(DateTime now, double bet, double winnings)
		{
			if (!HasStarted(now) || IsFinished(now))
			{
				return;
			}

			UserSpinCount++;
			UserTotalBet += Math.Max(0, bet);

			if (winnings > 0)
			{
				if (UserRecording == null)
				{
					UserRecording = new List<TournamentDataPoint>();
				}
				double startScore = UserCurrentScore;
				UserCurrentScore += winnings;
				HasWonOneSpin = true;
				UserRecording.Add(new TournamentDataPoint
				{
					Time = GetElapsed(now),
					StartScore = (float)startScore,
					EndScore = (float)UserCurrentScore
				});
			}

			UpdateRewardPool(now);
		}

		/// <summary>0-based: how many opponents are ahead of the player.</summary>
		public int GetPlace()
		{
			if (Opponents == null)
			{
				return 0;
			}
			return Opponents.Count(entrant => entrant.CurrentScore > UserCurrentScore);
		}

		/// <summary>The whole prize pool, once every entrant's bets are in.</summary>
		public double GetFinalRewardPool()
		{
			return Math.Floor(TotalRewardPool + UserTotalBet);
		}

		/// <summary>The prize of a 0-based place; none without opponents.</summary>
		public double GetReward(int place)
		{
			if (place < 0 || place >= RewardShares.Length || Opponents == null || Opponents.Count == 0)
			{
				return 0;
			}
			return Math.Floor(GetFinalRewardPool() * RewardShares[place]);
		}

		private void UpdateRewardPool(DateTime now)
		{
			double played = Duration > TimeSpan.Zero ? GetElapsed(now).TotalSeconds / Duration.TotalSeconds : 1;
			CurrentRewardPool = Math.Floor(TotalRewardPool * played + UserTotalBet);
		}
	}
}
