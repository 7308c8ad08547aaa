using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

/// <summary>
/// A set of three quests played in order ("&lt;set&gt;_1".."&lt;set&gt;_3"): the current quest is the first
/// whose reward has not been collected.
/// </summary>
public class Achievement
{
	public string Set;
	public List<Quest> SubQuests = new List<Quest>();

	/// <summary>Raised when the current quest moves closer to its target</summary>
	public event Action<Achievement> OnQuestProgress;

	/// <summary>Raised when the current quest reaches its target</summary>
	public event Action<Achievement> OnQuestComplete;

	private Quest trackedQuest;
	private double trackedProgress;

	private IEnumerable<Quest> Quests
	{
		get { return SubQuests.Where(q => q != null); }
	}

	/// <summary>
	/// The quest being played, null when every quest has been collected
	/// </summary>
	public Quest CurrentQuest(User user)
	{
		return Quests.FirstOrDefault(q => !q.IsCollected(user));
	}

	public bool IsComplete(User user)
	{
		return Quests.Any() && Quests.All(q => q.IsCollected(user));
	}

	/// <summary>
	/// Checks the current quest against the tracked resources: marks it completed when its target is
	/// reached and tells the listeners about progress and completion
	/// </summary>
	public void Update(User user)
	{
		Quest quest = CurrentQuest(user);
		if (quest == null)
		{
			return;
		}

		Resource completion = user.GetResource(quest.GetCompletionToken());
		if (completion.Count > 0)
		{
			return;
		}

		double progress = quest.GetProgress(user);

		if (progress >= quest.ResourceTarget)
		{
			completion.Count = 1;
			trackedQuest = quest;
			trackedProgress = progress;

			if (OnQuestComplete != null)
			{
				OnQuestComplete(this);
			}

			return;
		}

		if (quest.AllOrNothing && !string.IsNullOrEmpty(quest.TrackedResource))
		{
			// Short of the target in one go: the attempt does not count
			user.GetResource(quest.TrackedResource).Count = 0;
			progress = 0;
		}

		if (quest == trackedQuest && progress > trackedProgress && OnQuestProgress != null)
		{
			OnQuestProgress(this);
		}

		trackedQuest = quest;
		trackedProgress = progress;
	}
}
