using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// The player's tournaments: who he is on the tournament server, how many he has played,
	/// and the tournament of each bracket, by name ("Global500", "Global5000", "Global100000").
	/// </summary>
	public class TournamentCollection
	{
		public TournamentCollection()
		{
			Tournaments = new Dictionary<string, Tournament>();
		}

		/// <summary>Null until the player is registered with the tournament server.</summary>
		public TournamentPlayer UserPlayer { get; set; }

		public int TournamentsPlayed { get; set; }

		public Dictionary<string, Tournament> Tournaments { get; set; }
	}
}
