using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// Rewarded video ("watch to earn"): the player watches an ad and gets credits. The video is asked of AppLovin,
/// whose listener keeps whether one loaded; without one the watch to earn buttons stay hidden.
/// </summary>
public class IncentAdManager : MonoBehaviour
{
	private const string ViewCountResource = "WatchToEarnViews";
	private const string ViewDayDate = "WatchToEarnViewDay";
	private const string LastViewDate = "WatchToEarnLastView";

	/// <summary>Raised with the credits granted after a watched video</summary>
	public event Action<float> OnCreditsRedeemed;

	private void Awake()
	{
		// Survives scene loads, so a video's hidden callback still finds this object.
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Reward, daily limit and cooldown of watch to earn, from the player's bundle config
	/// </summary>
	public WatchToEarnConfig Config
	{
		get
		{
			User user = UserManager.Instance.User;
			Dictionary<string, string> attributes = null;

			if (user != null && user.LastBundleConfig != null && user.LastBundleConfig.WatchToEarnConfigVariants != null)
			{
				// Without a bundle config, the config is built from null attributes.
				attributes = user.LastBundleConfig.WatchToEarnConfigVariants.Current;
			}

			return new WatchToEarnConfig(attributes);
		}
	}

	/// <summary>
	/// True when a rewarded video is ready to play
	/// </summary>
	public bool HasAd
	{
		get { return AdManager.Instance.AppLovinListener.RewardedVideoLoaded; }
	}

	/// <summary>
	/// Asks AppLovin for a rewarded video; its listener hears whether one loaded
	/// </summary>
	public void Load()
	{
		if (HasAd)
		{
			return;
		}

		Debug.Log("IncentAdManager: requesting a rewarded video");
		AppLovin.LoadRewardedInterstitial();

		// Checked right after the request. A video that loads later is reported through the
		// listener.
		if (!HasAd)
		{
			Debug.Log("IncentAdManager: no rewarded video available");
		}
	}

	/// <summary>
	/// True when the player may watch a video for credits now: in the experiment, under the daily limit and past the cooldown
	/// </summary>
	public bool EligableForWatchToEarn()
	{
		User user = UserManager.Instance.User;
		// The player is eligible only when the WatchToEarn3 experiment is on (any value but 0).
		if (user == null || UserManager.Instance.GetExperiment("WatchToEarn3") == 0)
		{
			return false;
		}

		WatchToEarnConfig config = Config;

		if (user.Level.LevelNum < config.MinLevel)
		{
			return false;
		}

		// A DailyLimit of 0 means no limit.
		if (config.DailyLimit > 0 && GetViewsToday(user) >= config.DailyLimit)
		{
			return false;
		}

		DateTime? lastView = user.GetDate(LastViewDate);
		// The cooldown uses UTC, while the daily count uses the local date.
		if (lastView.HasValue && DateTime.UtcNow - lastView.Value < TimeSpan.FromMinutes(config.CooldownMinutes))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Plays a rewarded video; when it is closed, onFinished tells whether it was watched to the end (and credits granted)
	/// </summary>
	public void ShowAd(string source, Action<bool> onFinished)
	{
		LogEvent("watchToEarnRequest", source);

		if (!HasAd)
		{
			Debug.Log("IncentAdManager: no rewarded video to show for " + source);
			LogEvent("watchToEarnNoFill", source);

			if (onFinished != null)
			{
				onFinished(false);
			}

			return;
		}

		// credits only once the video has been watched to the end
		AppLovinStatusListener listener = AdManager.Instance.AppLovinListener;
		// Declared before the lambda so the lambda can unsubscribe itself. Each show then grants
		// at most once and calls onFinished once.
		Action<bool> hidden = null;
		hidden = watched =>
		{
			listener.RewardedVideoHidden -= hidden;
			if (watched)
			{
				RedeemReward(source);
			}

			if (onFinished != null)
			{
				onFinished(watched);
			}
		};
		listener.RewardedVideoHidden += hidden;
		AppLovin.ShowRewardedInterstitial();
	}

	private void RedeemReward(string source)
	{
		User user = UserManager.Instance.User;
		int reward = Config.Reward;

		user.Credits += reward;
		user.Stats.TrackInflow("watchToEarn", reward);
		RecordView(user);
		// Saved at once so the granted credits and the view count persist.
		UserManager.Instance.Save(true);

		LogEvent("watchToEarnComplete", source);

		if (OnCreditsRedeemed != null)
		{
			OnCreditsRedeemed(reward);
		}
	}

	private int GetViewsToday(User user)
	{
		DateTime? day = user.GetDate(ViewDayDate);
		// A count from another local day reads as 0. The stale count stays stored until RecordView
		// overwrites it.
		if (!day.HasValue || day.Value.Date != DateTime.Now.Date)
		{
			return 0;
		}

		return (int)user.GetResource(ViewCountResource).Count;
	}

	private void RecordView(User user)
	{
		int views = GetViewsToday(user);

		user.SetResource(ViewCountResource, views + 1);
		user.SetDate(ViewDayDate, DateTime.Now.Date);
		user.SetDate(LastViewDate, DateTime.UtcNow);
	}

	public void LogEvent(string eventName, string source)
	{
		AdManager.Instance.LogEvent(eventName, source);
	}
}
