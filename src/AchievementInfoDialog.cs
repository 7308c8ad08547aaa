/*
 * Shows one trial's title, description, progress and reward, and pays the trial when the dialog is
 * built for it. Build runs Collect before it fills the texts. The reward line therefore reads "You
 * won" on the showing that paid the reward and "Reward:" on every other showing. Closing through
 * the OK button or Close unsubscribes from the button and fires OnClose once.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class AchievementInfoDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh DescriptionText;
	public tk2dTextMesh ProgressText;
	public tk2dTextMesh RewardText;
	public tk2dUIItem OkButton;

	public event Action OnClose;

	private void Awake()
	{
		OkButton.OnClick += OkButton_OnClick;
	}

	/// <summary>
	/// Shows the trial; a trial that is complete pays its reward here, once (and its group's reward with the
	/// group's last trial).
	/// </summary>
	public void Build(Engine.Config.Achievement achievement, User user)
	{
		Engine.Config.AchievementGroupReward groupReward;
		bool collected = Collect(achievement, user, out groupReward);

		TitleText.text = achievement.Title;
		TitleText.Commit();

		DescriptionText.text = achievement.Description;
		DescriptionText.Commit();

		if (achievement.IsComplete(user))
		{
			ProgressText.text = "TRIAL COMPLETE!";
		}
		else
		{
			// Progress is capped at the target, so the shown count never goes past it.
			ProgressText.text = Util.CreditFormat(Math.Min(achievement.GetProgress(user), achievement.Target), false, false, Util.DecimalFormat.NoDecimals) + "/" +
			                    Util.CreditFormat(achievement.Target, false, false, Util.DecimalFormat.NoDecimals);
		}
		ProgressText.Commit();

		RewardText.text = (collected ? "You won " : "Reward: ") + FormatReward(achievement.Reward);
		if (groupReward != null)
		{
			RewardText.text += "\n" + groupReward.RewardText;
		}
		RewardText.Commit();

		// The complete value is sent as the bool's string, "True" or "False".
		StatsManager.Instance.LogEvent("trialInfoView", new Dictionary<string, object>() { { "trial", achievement.Id }, { "complete", achievement.IsComplete(user).ToString() } });
	}

	/// <summary>
	/// Credits entries use the credit format with a " Credits" suffix, and any other entry shows
	/// its count and then its name. All entries are joined with commas, and an empty reward gives
	/// an empty string.
	/// </summary>
	private static string FormatReward(List<Resource> reward)
	{
		List<string> parts = new List<string>();
		foreach (Resource r in reward)
		{
			if (r.Name == Resource.CreditsType)
			{
				parts.Add(Util.CreditFormat(r.Count, false, false, Util.DecimalFormat.NoDecimals) + " Credits");
			}
			else
			{
				parts.Add(r.Count + " " + r.Name);
			}
		}
		return string.Join(", ", parts.ToArray());
	}

	// Pays a complete trial once; groupReward is the group's reward when this trial completed the group.
	private bool Collect(Engine.Config.Achievement achievement, User user, out Engine.Config.AchievementGroupReward groupReward)
	{
		groupReward = null;
		// When the trial does not pay, nothing is logged, refreshed or saved.
		if (!achievement.Collect(user))
		{
			return false;
		}

		StatsManager.Instance.LogEvent("trialCollected", new Dictionary<string, object>() { { "trial", achievement.Id } });

		Engine.Config.AchievementGroupReward group = GameConfig.Instance.GetAchievementGroupReward(achievement.Group);
		// The group reward pays only when this trial's group is complete and the group's own
		// Collect succeeds.
		if (group != null && GameConfig.Instance.IsAchievementGroupComplete(user, achievement.Group) && group.Collect(user))
		{
			groupReward = group;
			StatsManager.Instance.LogEvent("trialGroupCollected", new Dictionary<string, object>() { { "group", achievement.Group } });
		}

		// Refreshes the credits shown by the current slot machine's UI, when one is open, before
		// the user is saved.
		UILogic ui = (UILogic)FindObjectOfType(typeof(UILogic));
		if (ui != null && ui.CurrentSlotMachineUI != null)
		{
			ui.CurrentSlotMachineUI.UpdateCredits(user.Credits, false, false);
		}
		UserManager.Instance.Save(true);
		return true;
	}

	private void OkButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		OkButton.OnClick -= OkButton_OnClick;

		base.Close();

		if (OnClose != null)
		{
			// OnClose is cleared before it runs, so a second Close does not call the same
			// listeners again.
			Action onClose = OnClose;
			OnClose = null;
			onClose();
		}
	}
}
