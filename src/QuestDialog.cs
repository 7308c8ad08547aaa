/*
 * Lists the player's quest sets as a column of QuestBar instances. Refresh updates the
 * achievements, adds or destroys bars until there is one per set, and inits each bar with its set.
 * OpenInit sets the title and logs how many sets exist, how many are complete and how many have a
 * completed current quest. Close pushes the player's credits and experience to the open machine's
 * meters before closing.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The quests: one bar for each quest set, showing its current quest.
/// </summary>
public class QuestDialog : DialogView
{
	public const string TITLE_TEXT = "QUESTS";

	public tk2dTextMesh TitleText;
	public QuestBar QuestBarPrefab;
	public GameObject QuestBarParent;
	public float QuestBarSpacing = 110f;
	public tk2dUIItem CloseButton;

	public event Action OnClose;

	private readonly List<QuestBar> questBars = new List<QuestBar>();

	private void Awake()
	{
		CloseButton.OnClick += CloseButton_OnClick;
	}

	/// <summary>
	/// Brings the quests up to date with the player's resources and shows them.
	/// </summary>
	public void Refresh()
	{
		// Runs first so the bars show progress and completion as of now.
		UserManager.Instance.UpdateAchievements();

		List<Achievement> achievements = UserManager.Instance.Achievements;

		while (questBars.Count < achievements.Count)
		{
			QuestBar bar = Instantiate(QuestBarPrefab);
			bar.transform.SetParent(QuestBarParent.transform, false);
			// Bars stack downwards by index; with the default spacing, the third bar sits at y =
			// -220.
			bar.transform.localPosition = new Vector3(0f, -questBars.Count * QuestBarSpacing, 0f);
			questBars.Add(bar);
		}

		while (questBars.Count > achievements.Count)
		{
			// Surplus bars are removed from the end, so bar indexes keep matching the achievement
			// list.
			Destroy(questBars[questBars.Count - 1].gameObject);
			questBars.RemoveAt(questBars.Count - 1);
		}

		for (int i = 0; i < achievements.Count; i++)
		{
			questBars[i].Init(achievements[i]);
		}
	}

	public void OpenInit()
	{
		TitleText.text = TITLE_TEXT;
		TitleText.Commit();

		User user = UserManager.Instance.User;
		List<Achievement> achievements = UserManager.Instance.Achievements;
		StatsManager.Instance.LogEvent("questDialogView", new Dictionary<string, object>()
		{
			{ "questSets", achievements.Count },
			{ "completedSets", achievements.FindAll(a => a.IsComplete(user)).Count },
			{ "collectable", achievements.FindAll(a => a.CurrentQuest(user) != null && a.CurrentQuest(user).IsCompleted(user)).Count }
		});
	}

	private void CloseButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		CloseButton.OnClick -= CloseButton_OnClick;

		// Collected rewards show on the machine's meters
		UILogic ui = (UILogic)FindObjectOfType(typeof(UILogic));
		if (ui != null && ui.CurrentSlotMachineUI != null)
		{
			ui.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
			ui.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, false, 1f);
		}

		base.Close();

		if (OnClose != null)
		{
			Action onClose = OnClose;
			OnClose = null;
			onClose();
		}
	}
}
