namespace Engine
{
	/// <summary>
	/// A player as the tournament server knows him; a bot has only a name.
	/// </summary>
	public class TournamentPlayer
	{
		public string Name { get; set; }
		public string FacebookId { get; set; }
		public string GameId { get; set; }
	}
}
