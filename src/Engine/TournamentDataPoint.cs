using System;

namespace Engine
{
	/// <summary>
	/// One scoring spin of a tournament run: when it came (from the start of the tournament)
	/// and the score before and after it.
	/// </summary>
	public class TournamentDataPoint
	{
		public TimeSpan Time { get; set; }
		public float StartScore { get; set; }
		public float EndScore { get; set; }
	}
}
