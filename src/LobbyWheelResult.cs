using Engine;

/// <summary>
/// What one spin of a lobby wheel granted.
/// </summary>
public class LobbyWheelResult
{
	public GameConfig.WheelReward WheelReward { get; set; }

	/// <summary>Amount the reward's payout table gives the player's level.</summary>
	public double Payout { get; set; }

	public double CreditGain { get; set; }
	public double ExpGain { get; set; }
	public int SpinGain { get; set; }
}
