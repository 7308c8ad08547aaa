/// <summary>
/// Credits for a player who comes back after the next noon
/// </summary>
public class NoonIncentive : Incentive
{
	public const int NoonNotificationId = 2000;

	public Incentive Init(int credits)
	{
		Type = NoonType;
		NotificationId = NoonNotificationId;
		Title = GameStrings.NoonIncentiveTitle;
		Subtitle = GameStrings.NoonIncentiveSubtitle;
		Reward = Credits(credits);
		return this;
	}
}
