namespace Engine
{
	/// <summary>
	/// The suit of a double-or-nothing card, or the suit a player bets on (four times the winnings).
	/// </summary>
	public enum DoubleOrNothingCard
	{
		None,
		Club,
		Spade,
		Heart,
		Diamond
	}
}
