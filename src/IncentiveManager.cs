using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Schedules the local notifications that bring the player back (retention, noon, hourly bonus, sales,
/// events, welcome back) and grants the rewards they carry once the player is back after their time.
/// Also redeems the rewards of deep links.
/// </summary>
public class IncentiveManager
{
	private const int DailyBonusNotificationId = 1001;
	private const int WelcomeBackNotificationId = 1002;
	private const int SaleNotificationId = 1003;
	private const int EventStartNotificationId = 1004;

	private const string LinkRewardFlagPrefix = "LinkReward_";
	private const string DefaultLinkGift = "LinkReward";

	private static IncentiveManager instance;

	/// <summary>App link url received before the lobby could handle it (deferred deep link)</summary>
	public static string DefferedAppLink;

	/// <summary>Raised when collected rewards changed the player's balance and the lobby should refresh</summary>
	public event Action ReloadLobby;

	private User user;

	private IncentiveManager()
	{
	}

	#region Singleton

	public static IncentiveManager Instance
	{
		get
		{
			return instance ?? (instance = new IncentiveManager());
		}
	}

	#endregion Singleton

	public void Init(User user)
	{
		this.user = user;
	}

	private User User
	{
		get { return user ?? UserManager.Instance.User; }
	}

	private List<Incentive> Pending
	{
		get
		{
			if (User.PendingIncentives == null)
			{
				User.PendingIncentives = new List<Incentive>();
			}

			return User.PendingIncentives;
		}
	}

	#region Scheduling

	/// <summary>
	/// Schedules the retention series for a newly installed game
	/// </summary>
	public void BuildInstallIncentives()
	{
		if (User == null)
		{
			return;
		}

		ScheduleRetentionIncentives();
	}

	/// <summary>
	/// Moves the retention series to count from this session
	/// </summary>
	public void RefreshIncentives()
	{
		if (User == null)
		{
			return;
		}

		ScheduleRetentionIncentives();
	}

	private void ScheduleRetentionIncentives()
	{
		Flush(Incentive.RetentionType);

		if (PlatformConstants.RetentionIncentives == null)
		{
			return;
		}

		DateTime now = DateTime.UtcNow;

		foreach (Incentive template in PlatformConstants.RetentionIncentives)
		{
			RetentionIncentive retention = template as RetentionIncentive;
			int days = retention != null ? retention.Days : 1;

			Schedule(template.ScheduleAt(now.AddDays(days)));
		}
	}

	/// <summary>
	/// Replaces the noon incentive with one for the coming noon
	/// </summary>
	public void FlushAndCreateNoonIncentive()
	{
		if (User == null)
		{
			return;
		}

		Flush(Incentive.NoonType);

		if (PlatformConstants.AfterNoonIncentive == null)
		{
			return;
		}

		DateTime now = DateTime.Now;
		DateTime noon = now.Date.AddHours(12);
		if (noon <= now)
		{
			noon = noon.AddDays(1);
		}

		Schedule(PlatformConstants.AfterNoonIncentive.ScheduleAt(noon.ToUniversalTime()));
	}

	/// <summary>
	/// Replaces the welcome back reminder with one for tomorrow, announcing the next daily streak credits
	/// </summary>
	public void FlushAndCreateWelcomeBackIncentive(int credits)
	{
		if (User == null)
		{
			return;
		}

		Flush(Incentive.WelcomeBackType);

		Schedule(new Incentive
		{
			Type = Incentive.WelcomeBackType,
			NotificationId = WelcomeBackNotificationId,
			Title = string.Format(GameStrings.WelcomeBackBonusIncentiveTitle, credits),
			Subtitle = GameStrings.WelcomeBackBonusIncentiveSubtitle,
			FireDate = DateTime.UtcNow.AddDays(1)
		});
	}

	/// <summary>
	/// Replaces the event reminder with one for the start of the next game event
	/// </summary>
	public void FlushAndCreateEventStartIncentive()
	{
		if (User == null)
		{
			return;
		}

		Flush(Incentive.EventStartType);

		GameEvent next = GameEventManager.Instance.NextEvent;
		if (next == null || !next.StartTime.HasValue)
		{
			return;
		}

		Schedule(new Incentive
		{
			Type = Incentive.EventStartType,
			NotificationId = EventStartNotificationId,
			Title = string.IsNullOrEmpty(next.StartNotifTitle) ? next.Key : next.StartNotifTitle,
			Subtitle = next.StartNotifSubtitle ?? string.Empty,
			FireDate = next.StartTime.Value.ToUniversalTime()
		});
	}

	/// <summary>
	/// Replaces the hourly bonus reminder with one for when the bonus can next be collected
	/// </summary>
	public void FlushAndCreateDailyBonusIncentive()
	{
		if (User == null)
		{
			return;
		}

		Flush(Incentive.DailyBonusType);

		DateTime ready = User.LastCollection + TimeSpan.FromMinutes(User.DailyBonusMinuteDuration);
		if (ready <= DateTime.Now)
		{
			return;
		}

		Schedule(new Incentive
		{
			Type = Incentive.DailyBonusType,
			NotificationId = DailyBonusNotificationId,
			Title = GameStrings.DailyBonusIncentiveTitle,
			Subtitle = GameStrings.DailyBonusIncentiveSubtitle,
			FireDate = ready.ToUniversalTime()
		});
	}

	/// <summary>
	/// Replaces the sale reminder with one for when the active sale can run again
	/// </summary>
	public void FlushAndCreateSaleIncentive()
	{
		if (User == null)
		{
			return;
		}

		Flush(Incentive.SaleType);

		DateTime? nextStart = SaleManager.Instance.GetNextStartTime(SaleManager.Instance.ActiveSale);
		if (!nextStart.HasValue)
		{
			return;
		}

		Schedule(new Incentive
		{
			Type = Incentive.SaleType,
			NotificationId = SaleNotificationId,
			Title = GameStrings.SaleIncentiveTitle,
			Subtitle = GameStrings.SaleIncentiveSubtitle,
			FireDate = nextStart.Value
		});
	}

	private void Schedule(Incentive incentive)
	{
		Pending.Add(incentive);
		Debug.Log("Scheduled local notification " + incentive + ": " + incentive.Title);
	}

	/// <summary>
	/// Cancels the pending incentives of one kind
	/// </summary>
	private void Flush(string type)
	{
		List<Incentive> flushed = Pending.FindAll(i => i.Type == type);

		foreach (Incentive incentive in flushed)
		{
			Pending.Remove(incentive);
			Debug.Log("Cancelled local notification " + incentive);
		}
	}

	#endregion Scheduling

	#region Rewards

	/// <summary>
	/// Grants the rewards of every incentive whose time has come and removes them; returns them
	/// </summary>
	public List<Incentive> CollectRewards()
	{
		if (User == null)
		{
			return new List<Incentive>();
		}

		DateTime now = DateTime.UtcNow;
		List<Incentive> due = Pending.FindAll(i => i.IsDue(now));

		return Collect(due);
	}

	/// <summary>
	/// Grants the rewards of deep links not yet collected
	/// </summary>
	public void CollectLinkRewards()
	{
		if (User == null)
		{
			return;
		}

		Collect(Pending.FindAll(i => i.Type == Incentive.LinkType));
	}

	/// <summary>
	/// Rewards a deep link: each link id is rewarded once, however many times it is delivered
	/// </summary>
	public void CreateAndFlushDailyLinkRewards(string linkId)
	{
		if (User == null || string.IsNullOrEmpty(linkId))
		{
			return;
		}

		string flag = LinkRewardFlagPrefix + linkId;
		if (User.HasFlag(flag))
		{
			Debug.Log("Link reward already collected: " + linkId);
			return;
		}

		Resource gift = GetLinkGift(linkId);
		if (gift == null)
		{
			Debug.LogWarning("No reward configured for link " + linkId);
			return;
		}

		User.SetFlag(flag);
		Pending.Add(new Incentive
		{
			Type = Incentive.LinkType,
			Title = linkId,
			FireDate = DateTime.UtcNow,
			Reward = new List<Resource> { new Resource { Name = gift.Name, Count = gift.Count } }
		});

		CollectLinkRewards();
	}

	/// <summary>
	/// The bundle config's gift for the link id, else its general link gift; null when neither is configured
	/// </summary>
	private Resource GetLinkGift(string linkId)
	{
		BundleConfig bundleConfig = User.LastBundleConfig;
		if (bundleConfig == null)
		{
			return null;
		}

		Resource gift = bundleConfig.GetGift(linkId);
		if (gift == null || gift.Count <= 0)
		{
			gift = bundleConfig.GetGift(DefaultLinkGift);
		}

		return gift != null && gift.Count > 0 ? gift : null;
	}

	private List<Incentive> Collect(List<Incentive> incentives)
	{
		bool rewarded = false;

		foreach (Incentive incentive in incentives)
		{
			Pending.Remove(incentive);

			if (!incentive.HasReward)
			{
				continue;
			}

			User.UpdateResources(incentive.Reward);
			rewarded = true;

			foreach (Resource resource in incentive.Reward)
			{
				if (resource.Name == Resource.CreditsType)
				{
					User.Stats.TrackInflow("incentive" + incentive.Type, resource.Count);
				}
			}

			StatsManager.Instance.LogEvent("incentiveCollected", new Dictionary<string, object>
			{
				{ "type", incentive.Type },
				{ "notificationId", incentive.NotificationId },
				{ "reward", string.Join(",", incentive.Reward.Select(r => r.Name + ":" + r.Count).ToArray()) }
			});
		}

		if (incentives.Count > 0)
		{
			UserManager.Instance.Save(true);
		}

		if (rewarded && ReloadLobby != null)
		{
			ReloadLobby();
		}

		return incentives;
	}

	#endregion Rewards
}
