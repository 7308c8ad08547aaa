using System;
using System.Collections.Generic;
using Engine;

/// <summary>
/// One step of an achievement set: reach a target on a tracked user resource, then collect the reward.
/// Completion and collection are kept as user resources (tokens), so they survive restarts.
/// </summary>
public class Quest
{
	public Quest()
	{
		Reward = new List<Resource>();
		RewardExpSize = "small";
	}

	/// <summary>Id from the game config, "&lt;set&gt;_1".."&lt;set&gt;_3"</summary>
	public string Id { get; set; }

	public string Title { get; set; }

	public string Description { get; set; }

	/// <summary>User resource that measures progress</summary>
	public string TrackedResource { get; set; }

	/// <summary>Value of the tracked resource that completes the quest</summary>
	public double ResourceTarget { get; set; }

	/// <summary>The target must be reached at once: a smaller amount does not count towards it</summary>
	public bool AllOrNothing { get; set; }

	/// <summary>Size of the reward badge: "small", "medium" or "large"</summary>
	public string RewardExpSize { get; set; }

	/// <summary>Experience granted on collection</summary>
	public double RewardExp { get; set; }

	/// <summary>Resources granted on collection</summary>
	public List<Resource> Reward { get; set; }

	/// <summary>
	/// Resource set to 1 once the reward has been collected
	/// </summary>
	public string GetCollectionToken()
	{
		return "Quest_" + Id + "_Collected";
	}

	/// <summary>
	/// Resource set to 1 once the quest has been completed
	/// </summary>
	public string GetCompletionToken()
	{
		return "Quest_" + Id + "_Completed";
	}

	public double GetProgress(User user)
	{
		if (string.IsNullOrEmpty(TrackedResource))
		{
			return 0;
		}

		return user.GetResource(TrackedResource).Count;
	}

	public bool IsCompleted(User user)
	{
		return user.GetResource(GetCompletionToken()).Count > 0 || GetProgress(user) >= ResourceTarget;
	}

	public bool IsCollected(User user)
	{
		return user.GetResource(GetCollectionToken()).Count > 0;
	}

	/// <summary>
	/// Grants the reward of a completed quest, once
	/// </summary>
	public void Collect(User user)
	{
		if (IsCollected(user) || !IsCompleted(user))
		{
			return;
		}

		user.GetResource(GetCompletionToken()).Count = 1;
		user.GetResource(GetCollectionToken()).Count = 1;

		if (Reward != null && Reward.Count > 0)
		{
			user.UpdateResources(Reward);
		}

		if (RewardExp > 0)
		{
			user.Exp += RewardExp;
		}

		StatsManager.Instance.LogEvent("questCollected", new Dictionary<string, object>
		{
			{ "quest", Id },
			{ "playerLevel", user.Level.LevelNum.ToString() }
		});

		UserManager.Instance.Save(true);
	}
}
