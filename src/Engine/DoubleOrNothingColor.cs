namespace Engine
{
	/// <summary>
	/// The colour a double-or-nothing player bets on (double the winnings).
	/// </summary>
	public enum DoubleOrNothingColor
	{
		None,
		Red,
		Black
	}
}
