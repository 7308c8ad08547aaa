/*
 * Draws one achievement row from its current quest. It shows three stars, the title and
 * description, a progress bar or a finished state, and one reward icon. Init is the only place
 * that builds the row. Refresh and the collect handler both rerun Init with the stored
 * Achievement, so after a quest is collected the row advances to the next quest. When there is no
 * current quest and the achievement is complete, the last sub-quest is shown with every star dark
 * and the Done marker on. If there is no current quest and the achievement is not complete, Init
 * stores it but changes nothing.
 */
using Engine;
using UnityEngine;
using System;

public class QuestBar : MonoBehaviour
{
    public tk2dSprite Star1;
    public tk2dSprite Star2;
    public tk2dSprite Star3;

    public tk2dTextMesh Title;
    public tk2dTextMesh Description;
    public tk2dTextMesh RewardLabel;
    public tk2dTextMesh ProgressBarText;

    public GameObject SmallReward;
    public GameObject MediumReward;
    public GameObject LargeReward;

    public tk2dClippedSprite ProgressBar;
    public tk2dSprite ProgressBarBG;

    public GameObject Done;
    public GameObject RightSide;

    private Achievement Achievement;

    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// The reward is collected only if the current quest exists and is completed. The row is
    /// redrawn either way.
    /// </summary>
    void CollectButton_OnClick()
    {
        User user = UserManager.Instance.User;
        Quest quest = Achievement.CurrentQuest(user);
        if (quest != null && quest.IsCompleted(user))
        {
            quest.Collect(user);
        }

        Init(Achievement);
    }

    /// <summary>
    /// Does nothing until Init has been called once, because Achievement starts null.
    /// </summary>
    public void Refresh()
    {
        if (Achievement != null)
        {
            Init(Achievement);
        }
    }

    public void Init(Achievement achieve)
    {
        Achievement = achieve;
        User user = UserManager.Instance.User;

        Quest quest = achieve.CurrentQuest(user);

        if (quest == null)
        {
            // if no current quest, must be complete, so show last quest with done button
            if (Achievement.IsComplete(user))
            {
                // The last sub-quest stands in for the finished achievement. Its progress bar,
                // reward label and reward icons are hidden.
                quest = achieve.SubQuests[achieve.SubQuests.Count - 1];
                Title.text = quest.Title;
                Title.Commit();

                Description.text = quest.Description;
                Description.Commit();

                Star1.SetSprite("achievement_star_dark");
                Star2.SetSprite("achievement_star_dark");
                Star3.SetSprite("achievement_star_dark");

                Done.SetActive(true);

                ProgressBar.gameObject.SetActive(false);
                ProgressBarBG.gameObject.SetActive(false);
                RewardLabel.gameObject.SetActive(false);

                LargeReward.gameObject.SetActive(false);
                MediumReward.gameObject.SetActive(false);
                SmallReward.gameObject.SetActive(false);
            }

            return;
        }

        // light up all stars, then display star based on quest level
        LargeReward.gameObject.SetActive(false);
        MediumReward.gameObject.SetActive(false);
        SmallReward.gameObject.SetActive(false);

        Star1.SetSprite("achievement_star_light");
        Star2.SetSprite("achievement_star_light");
        Star3.SetSprite("achievement_star_light");

        RightSide.SetActive(true);

        // The quest's position picks the stars. Index 0 leaves all three lit, 1 darkens the first,
        // and 2 darkens the first two. Any other index, including -1 if the quest is not in the
        // list, leaves all three lit.
        int questIndex = achieve.SubQuests.IndexOf(quest);
        switch (questIndex)
        {
            case 1:
                Star1.SetSprite("achievement_star_dark");
                break;
            case 2:
                Star1.SetSprite("achievement_star_dark");
                Star2.SetSprite("achievement_star_dark");
                break;
        }

        Title.text = quest.Title;
        Title.Commit();

        Description.text = quest.Description;
        Description.Commit();

        // quest already complete but not collected yet
        if (quest.IsCompleted(user))
        {
            Done.SetActive(false);

            ProgressBar.gameObject.SetActive(false);
            ProgressBarBG.gameObject.SetActive(false);
            RewardLabel.gameObject.SetActive(false);
        }
        else
        {
            Done.SetActive(false);

            ProgressBar.gameObject.SetActive(true);
            ProgressBarBG.gameObject.SetActive(true);
            RewardLabel.gameObject.SetActive(true);

            double progress = user.GetResource(quest.TrackedResource).Count;

            float clipProgress = 0;
            // All-or-nothing quests always show "0/1" with an empty bar here, because a completed
            // one takes the branch above.
            if (quest.AllOrNothing)
            {
                ProgressBarText.text = "0/1";
            }
            else
            {
                // The clip width is the fraction reached. For example, 50 of a 200 target gives
                // 0.25, so a quarter of the bar shows.
                clipProgress = (float)(progress / quest.ResourceTarget);
                ProgressBarText.text = Util.CreditFormat(progress, false, false, Util.DecimalFormat.NoDecimals) + "/" +
                                       Util.CreditFormat(quest.ResourceTarget, false, false, Util.DecimalFormat.NoDecimals);
            }

            ProgressBar.ClipRect = new Rect(0, 0, clipProgress, 1);
            ProgressBarText.Commit();
        }

        // Only "large" and "medium" are matched; any other value, including null, shows the small
        // reward icon.
        switch (quest.RewardExpSize)
        {
            case "large":
                LargeReward.gameObject.SetActive(true);
                break;
            case "medium":
                MediumReward.gameObject.SetActive(true);
                break;
            default:
                SmallReward.gameObject.SetActive(true);
                break;
        }
    }
}
