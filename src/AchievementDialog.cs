/*
 * Lays out the high-roller trials as a column of generated cards under TrialParent, one card per
 * configured trial, plus a line naming the next group reward. Build can be called again at any
 * time: it destroys the previous cards and rebuilds them from the user and config it keeps. The
 * card click handler uses that to refresh the screen after the OnInfoClick listeners have run. A
 * card's click goes to OnLockedClick when its group was locked at build time, and to OnInfoClick
 * with its trial otherwise. The locked panel, its text and its OK button are always shown and
 * hidden together.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The high-roller trials screen, shown on entering a high-roller machine: the trials by group, locked
/// until the groups before them are complete.
/// </summary>
public class AchievementDialog : MonoBehaviour
{
	public const string TITLE_TEXT = "HIGH ROLLER TRIALS";

	public tk2dUIItem LobbyButton;
	public tk2dUIItem RulesButton;
	public tk2dUIItem PlayButton;

	public tk2dTextMesh TitleText;
	public tk2dTextMesh RewardText;
	public GameObject TrialParent;
	public float TrialSpacing = 80f;

	public GameObject LockedPanel;
	public tk2dTextMesh LockedText;
	public tk2dUIItem LockedOkButton;

	public event Action<Engine.Config.Achievement> OnInfoClick;
	public event Action OnLockedClick;

	private readonly List<GameObject> trialCards = new List<GameObject>();
	private User user;
	private GameConfig config;

	private void Awake()
	{
		LockedOkButton.OnClick += LockedOkButton_OnClick;
		HideLockedDialog();
	}

	public void Build(User user, GameConfig config)
	{
		this.user = user;
		this.config = config;

		// Unity defers Destroy to the end of the frame, so the old cards stay in the hierarchy
		// until then. The list is cleared right away so that it holds only the new cards.
		foreach (GameObject card in trialCards)
		{
			Destroy(card);
		}
		trialCards.Clear();
		HideLockedDialog();

		TitleText.text = TITLE_TEXT;
		TitleText.Commit();

		// Cards follow the config's order, and each card's lock state comes from its trial's
		// group.
		for (int i = 0; i < config.Achievements.Count; i++)
		{
			Engine.Config.Achievement trial = config.Achievements[i];
			trialCards.Add(BuildCard(trial, user, config.IsAchievementGroupUnlocked(user, trial.Group), i));
		}

		// This picks the first group reward, in list order, whose group is not complete. Complete
		// groups are skipped wherever they sit in the list.
		Engine.Config.AchievementGroupReward nextReward = config.AchievementGroupRewards.Find(r => !config.IsAchievementGroupComplete(user, r.Group));
		if (nextReward != null)
		{
			RewardText.text = string.Format("Complete every tier {0} trial to win {1} credits!", nextReward.Group,
			                                Util.CreditFormat(nextReward.Reward.SumResource(Resource.CreditsType), false, false, Util.DecimalFormat.NoDecimals));
		}
		else
		{
			// With no group reward left, the text says every trial is complete, or stays empty
			// when no trials are configured.
			RewardText.text = config.Achievements.Count > 0 ? "All trials complete!" : string.Empty;
		}
		RewardText.Commit();
	}

	private GameObject BuildCard(Engine.Config.Achievement trial, User user, bool unlocked, int index)
	{
		GameObject card = new GameObject("TrialButton");
		card.transform.SetParent(TrialParent.transform, false);
		// Cards stack downward. With the default spacing of 80, the card at index 2 sits at y =
		// -160.
		card.transform.localPosition = new Vector3(0f, -index * TrialSpacing, 0f);

		tk2dSprite icon = new GameObject("Icon").AddComponent<tk2dSprite>();
		icon.transform.SetParent(card.transform, false);

		tk2dTextMesh title = new GameObject("Title").AddComponent<tk2dTextMesh>();
		title.transform.SetParent(card.transform, false);
		title.text = string.Format("Tier {0}: {1}", trial.Group, trial.Title);
		title.Commit();

		tk2dTextMesh status = new GameObject("Status").AddComponent<tk2dTextMesh>();
		status.transform.SetParent(card.transform, false);

		// The checks run in this order. A locked card shows LOCKED even when its trial is
		// collected, and a collected trial shows COMPLETE rather than COLLECT REWARD.
		if (!unlocked)
		{
			icon.SetSprite("achievement_lock");
			status.text = "LOCKED";
		}
		else if (trial.IsCollected(user))
		{
			icon.SetSprite("achievement_star_light");
			status.text = "COMPLETE";
		}
		else if (trial.IsComplete(user))
		{
			icon.SetSprite("achievement_star_light");
			status.text = "COLLECT REWARD";
		}
		else
		{
			icon.SetSprite("achievement_star_dark");
			status.text = Util.CreditFormat(trial.GetProgress(user), false, false, Util.DecimalFormat.NoDecimals) + "/" +
			              Util.CreditFormat(trial.Target, false, false, Util.DecimalFormat.NoDecimals);
		}
		status.Commit();

		tk2dUIItem item = card.AddComponent<tk2dUIItem>();
		// The handler captures unlocked and trial as they were at this build. A later change shows
		// only after the next Build.
		item.OnClick += () =>
		{
			if (!unlocked)
			{
				if (OnLockedClick != null)
				{
					OnLockedClick();
				}
			}
			else if (OnInfoClick != null)
			{
				OnInfoClick(trial);
				// The info dialog pays a complete trial: show it collected
				Build(this.user, this.config);
			}
		};

		return card;
	}

	public void ShowLockedDialog(string text)
	{
		LockedText.text = text;
		LockedText.Commit();

		LockedPanel.SetActive(true);
		LockedText.gameObject.SetActive(true);
		LockedOkButton.gameObject.SetActive(true);
	}

	private void HideLockedDialog()
	{
		LockedPanel.SetActive(false);
		LockedText.gameObject.SetActive(false);
		LockedOkButton.gameObject.SetActive(false);
	}

	private void LockedOkButton_OnClick()
	{
		HideLockedDialog();
	}

	private void OnDestroy()
	{
		LockedOkButton.OnClick -= LockedOkButton_OnClick;
	}
}
