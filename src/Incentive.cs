using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Newtonsoft.Json;

/// <summary>
/// A local notification, scheduled for a given time, that may carry a reward. The reward is granted
/// when the player is back in the game after that time. Pending incentives are kept in User.PendingIncentives.
/// </summary>
public class Incentive
{
	public const string RetentionType = "Retention";
	public const string NoonType = "Noon";
	public const string DailyBonusType = "DailyBonus";
	public const string WelcomeBackType = "WelcomeBack";
	public const string SaleType = "Sale";
	public const string EventStartType = "EventStart";
	public const string LinkType = "Link";

	public Incentive()
	{
		Reward = new List<Resource>();
	}

	/// <summary>Kind of incentive; a flush replaces the pending incentives of one kind</summary>
	public string Type { get; set; }

	/// <summary>Id of the local notification</summary>
	public int NotificationId { get; set; }

	public string Title { get; set; }

	public string Subtitle { get; set; }

	/// <summary>UTC time the notification fires and the reward becomes collectable</summary>
	public DateTime FireDate { get; set; }

	/// <summary>What the player gets on return; empty for a plain reminder</summary>
	public List<Resource> Reward { get; set; }

	[JsonIgnore]
	public bool HasReward
	{
		get { return Reward != null && Reward.Any(r => r.Count > 0); }
	}

	public bool IsDue(DateTime utcNow)
	{
		return FireDate <= utcNow;
	}

	/// <summary>
	/// A pending copy of this incentive firing at the given UTC time
	/// </summary>
	public Incentive ScheduleAt(DateTime fireDateUtc)
	{
		return new Incentive
		{
			Type = Type,
			NotificationId = NotificationId,
			Title = Title,
			Subtitle = Subtitle,
			FireDate = fireDateUtc,
			Reward = Reward == null ? new List<Resource>() : Reward.Select(r => new Resource { Name = r.Name, Count = r.Count }).ToList()
		};
	}

	protected static List<Resource> Credits(int amount)
	{
		return new List<Resource> { new Resource { Name = Resource.CreditsType, Count = amount } };
	}

	public override string ToString()
	{
		return Type + " #" + NotificationId + " at " + FireDate.ToString("u");
	}
}
