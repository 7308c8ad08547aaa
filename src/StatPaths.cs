/// <summary>
/// Names of analytics events logged from several places
/// </summary>
public static class StatPaths
{
	public static class Event
	{
		public const string DailyBonusStreakReset = "dailyBonusStreakReset";
		public const string DailyBonusStreakRewarded = "dailyBonusStreakRewarded";
	}
}
