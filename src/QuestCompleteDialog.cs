/*
 * Shows a quest set's current quest as complete and collects its reward. On Collect it grants the
 * reward through Quest.Collect, raises OnReward and re-runs the achievement update, then closes.
 * Init must run before the button is clicked, because the click acts on the quest Init picked.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// Tells that the current quest of a set is complete and collects its reward.
/// </summary>
public class QuestCompleteDialog : DialogView
{
	public const string TITLE_TEXT = "QUEST COMPLETE!";

	public tk2dTextMesh TitleText;
	public tk2dTextMesh QuestTitleText;
	public tk2dTextMesh DescriptionText;
	public tk2dTextMesh RewardText;
	public tk2dUIItem CollectButton;

	public event Action OnClose;
	public event Action OnReward;

	private Quest Quest;

	private void Awake()
	{
		CollectButton.OnClick += CollectButton_OnClick;
	}

	public void Init(Achievement achieve)
	{
		User user = UserManager.Instance.User;

		// The current quest; the set's last one when it has been collected meanwhile
		Quest = achieve.CurrentQuest(user);
		if (Quest == null && achieve.SubQuests.Count > 0)
		{
			Quest = achieve.SubQuests[achieve.SubQuests.Count - 1];
		}

		TitleText.text = TITLE_TEXT;
		TitleText.Commit();

		QuestTitleText.text = Quest != null ? Quest.Title : string.Empty;
		QuestTitleText.Commit();

		DescriptionText.text = Quest != null ? Quest.Description : string.Empty;
		DescriptionText.Commit();

		RewardText.text = Quest != null ? FormatReward(Quest) : string.Empty;
		RewardText.Commit();
	}

	private static string FormatReward(Quest quest)
	{
		List<string> parts = new List<string>();
		foreach (Resource r in quest.Reward)
		{
			if (r.Name == Resource.CreditsType)
			{
				parts.Add("+" + Util.CreditFormat(r.Count, false, false, Util.DecimalFormat.NoDecimals) + " Credits");
			}
			else
			{
				// Other resources show their raw count and name, e.g. a count of 3 reads "+3"
				// followed by the name.
				parts.Add("+" + r.Count + " " + r.Name);
			}
		}
		if (quest.RewardExp > 0)
		{
			parts.Add("+" + Util.CreditFormat(quest.RewardExp, false, false, Util.DecimalFormat.NoDecimals) + " XP");
		}
		return string.Join(" ", parts.ToArray());
	}

	private void CollectButton_OnClick()
	{
		User user = UserManager.Instance.User;
		// Checks again at click time, so a reward already collected is not granted twice; the
		// dialog closes either way.
		if (Quest != null && !Quest.IsCollected(user) && Quest.IsCompleted(user))
		{
			Quest.Collect(user);

			if (OnReward != null)
			{
				OnReward();
			}

			// The next quest of the set may be complete already
			UserManager.Instance.UpdateAchievements();
		}

		Close();
	}

	public override void Close()
	{
		// Undoes the subscription made in Awake.
		CollectButton.OnClick -= CollectButton_OnClick;

		base.Close();

		if (OnClose != null)
		{
			// OnClose is cleared before it runs, so its handlers fire only once even if Close is
			// called again.
			Action onClose = OnClose;
			OnClose = null;
			onClose();
		}
	}
}
