using System;
using System.Collections.Generic;

/// <summary>
/// A credit sale as defined in the purchase config: while it is active the sale packages give extra credits
/// </summary>
public class Sale
{
	public Sale(string name, string titleGraphic, int priority, float percentExtraCredits, List<Condition> conditions, TimeSpan duration, TimeSpan coolDown, TimeSpan lobbyDialogCooldown, bool skipToBuyPage)
	{
		Key = name;
		TitleGraphicOverride = titleGraphic;
		Priority = priority;
		PercentageDiscount = percentExtraCredits;
		Conditions = conditions ?? new List<Condition>();
		Duration = duration;
		CoolDown = coolDown;
		LobbyDialogCooldown = lobbyDialogCooldown;
		SkipToBuyPage = skipToBuyPage;
	}

	/// <summary>Name of the sale, also the key of its start time in User.SaleTimestamps</summary>
	public string Key { get; private set; }

	/// <summary>Sprite shown as the sale dialog's title</summary>
	public string TitleGraphicOverride { get; private set; }

	/// <summary>Among sales that could run, the highest priority wins</summary>
	public int Priority { get; private set; }

	/// <summary>Extra credits on sale packages, as a fraction (0.5 = 50% more)</summary>
	public float PercentageDiscount { get; private set; }

	public List<Condition> Conditions { get; private set; }

	/// <summary>How long the sale runs once started; zero means untimed (active as long as its conditions hold)</summary>
	public TimeSpan Duration { get; private set; }

	/// <summary>Time after the sale ends before it can start again</summary>
	public TimeSpan CoolDown { get; private set; }

	/// <summary>Minimum time between two automatic sale dialogs in the lobby</summary>
	public TimeSpan LobbyDialogCooldown { get; private set; }

	/// <summary>Open the purchase page directly instead of the sale dialog</summary>
	public bool SkipToBuyPage { get; private set; }

	public bool IsTimed
	{
		get { return Duration > TimeSpan.Zero; }
	}

	public bool AreConditionsValid()
	{
		return Condition.AreConditionsValid(Conditions);
	}
}
