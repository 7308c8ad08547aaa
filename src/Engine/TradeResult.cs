namespace Engine
{
	/// <summary>
	/// The feature a trade gave: its payout's RewardType is "Bonus" or "FreeSpin".
	/// </summary>
	public class TradeResult : Winning
	{
	}
}
