namespace Engine
{
	/// <summary>
	/// The player's guess at the next card of a Hi-Lo game.
	/// </summary>
	public enum HiLoChoice
	{
		High,
		Low,
		Tie
	}
}
