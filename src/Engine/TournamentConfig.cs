namespace Engine
{
	public class TournamentConfig
	{
		public string MachineName { get; set; }
		public double TargetScoreScalar { get; set; }

		/// <summary>Length of a tournament in seconds.</summary>
		public double Time { get; set; }
	}
}
