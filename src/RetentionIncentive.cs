/// <summary>
/// Credits for a player who comes back after staying away a number of days
/// </summary>
public class RetentionIncentive : Incentive
{
	/// <summary>Days after the last session the notification fires</summary>
	public int Days { get; set; }

	public Incentive Init(int days, int credits, int notificationId)
	{
		Type = RetentionType;
		Days = days;
		NotificationId = notificationId;
		Title = string.Format(GameStrings.RetentionIncentiveTitle, credits);
		Subtitle = GameStrings.RetentionIncentiveSubtitle;
		Reward = Credits(credits);
		return this;
	}
}
