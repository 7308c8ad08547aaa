namespace Engine
{
	/// <summary>
	/// Credits a bonus game, free-spin round or double-or-nothing added to the spin that led to it.
	/// The credits were paid by that game; this only counts them with the spin.
	/// </summary>
	public class BonusWinning : Winning
	{
		public BonusWinning(double credits)
		{
			Payout = new Payout { Amount = credits, ScalesWithBet = false };
			Award = new Resource { Name = Resource.CreditsType, Count = credits };
		}
	}
}
