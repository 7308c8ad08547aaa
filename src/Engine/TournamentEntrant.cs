using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// An opponent of a tournament: an earlier run of another player, replayed over the tournament's time.
	/// </summary>
	public class TournamentEntrant
	{
		public TournamentEntrant()
		{
			Recording = new List<TournamentDataPoint>();
		}

		public TournamentPlayer Player { get; set; }
		public List<TournamentDataPoint> Recording { get; set; }

		/// <summary>The score of the replay as of the last step of the tournament.</summary>
		public double CurrentScore { get; set; }

		public double VIPPoints { get; set; }

		/// <summary>The score the recorded run had reached that long after its start.</summary>
		public double ScoreAt(TimeSpan elapsed)
		{
			double score = 0;
			if (Recording == null)
			{
				return score;
			}

			TimeSpan latest = TimeSpan.MinValue;
			foreach (TournamentDataPoint point in Recording)
			{
				if (point != null && point.Time <= elapsed && point.Time >= latest)
				{
					latest = point.Time;
					score = point.EndScore;
				}
			}
			return score;
		}
	}
}
