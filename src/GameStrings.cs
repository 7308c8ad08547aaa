/*
 * Holds player-facing text for notifications, rate-app prompts and the high-roller entry gate. The
 * texts are public static strings, not constants, so they can be reassigned at runtime.
 */
using UnityEngine;

public class GameStrings
{
	//Common in-game messages
	public static string DailyBonusIncentiveTitle = "Your credit bonus is ready to collect!";
	public static string DailyBonusIncentiveSubtitle = "Get your free credits now!";
	public static string DailyBonusIncentiveTitleAndSub = "Your credit bonus is ready to collect! Get your free credits now!";

	/// <summary>
	/// Each incentive comes as a title, a subtitle and one combined line. A {0} is a format
	/// placeholder for the credit amount.
	/// </summary>
	public static string WelcomeBackBonusIncentiveTitle = "{0} FREE credits are waiting to be claimed.";
	public static string WelcomeBackBonusIncentiveSubtitle = "Play Multi Reel Jackpot Slots today!";
	public static string WelcomeBackBonusIncentiveTitleAndSub = "{0} FREE credits are waiting to be claimed. Play Multi Reel Jackpot Slots today!";

	public static string RetentionIncentiveTitle = "You won {0} FREE bonus credits!";
	public static string RetentionIncentiveSubtitle = "Play Multi Reel Jackpot Slots and win big!";
	public static string RetentionIncentiveTitleAndSub = "You won {0} FREE bonus credits! Play Multi Reel Jackpot Slots and win big!";

	public static string NoonIncentiveTitle = "Free Credits! Multi Reel Jackpot Slots, baby!";
	public static string NoonIncentiveSubtitle = "You've already won free credits!";
	/// <summary>
	/// The combined noon text rewords the title and subtitle instead of joining them, so it is not
	/// Title followed by Subtitle.
	/// </summary>
	public static string NoonIncentiveTitleAndSub = "Multi Reel Jackpot Slots, baby! Here's some free credits!";

	public static string SaleIncentiveTitle = "A sale just started!";
	public static string SaleIncentiveSubtitle = "Play now for great deals on credits!";
	public static string SaleIncentiveTitleAndSub = "A sale just started! Play now for great deals on credits!";

	public static string RateAppDialogText = "Share your love of Vegas and rate this game!";
	public static string RateAppFeedbackText = "If you have any suggestions or trouble with the game, please contact us!";
    public static string RateAppRequestText1 = "Lady luck treating you well? Give Multi Reel Jackpot Slots a review!";
    public static string RateAppRequestText2 = "5 Star reviews help us keep free updates coming.";
    
	/// <summary>
	/// {0} takes the minimum credit count needed to enter.
	/// </summary>
	public static string HighRollerRequirementText = "You require at least {0} credits to enter the Penthouse.";
}
