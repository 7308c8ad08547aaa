/*
 * Incentivized rating prompt. Opening it logs a view and resets the session-day counter. The
 * player picks 1 to 5 stars, which enables Submit. Submitting logs the rating, grants the
 * configured credits, stamps LastRatingDate and queues a follow-on dialog: a review request for
 * five stars, or an email feedback request otherwise. The OnClose callback is passed on to that
 * follow-on, so it runs when the whole flow ends, not when this dialog closes. The static checks
 * combine a win multiplier with per-version, date and session-day limits to decide whether the
 * prompt may show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RateAppDialogV2 : DialogView
{
    public tk2dTextMesh CreditTextField;

    public tk2dUIItem SubmitButton;
    public tk2dSlicedSprite SubmitButtonImage;

    public tk2dUIItem CloseButton;

    public List<tk2dUIItem> StarButtons;
    public List<tk2dSprite> StarImages;

    public System.Action OnClose { get; set; }

    private int SelectedStarRating {  get; set; }
    private double CreditGrant { get; set; }

    void Start()
    {
        StatsManager.Instance.LogEvent("rateDialogView", StatsManager.Instance.BuildPlayerStateStats());

        // Showing the prompt resets the day counter that CanShowFromMultiplier requires to be at
        // least 3.
        UserManager.Instance.User.GetResource("RatingSessionDays").Count = 0;

        // -1 means no star is chosen yet; Submit ignores clicks until a star is picked.
        SelectedStarRating = -1;

        EnableSubmitButton(false);

        var config = PlatformConstants.GetConfig<RateAppConfig>();
        // Without config, CreditGrant stays 0, so no credits are granted and the credit text is
        // left as it is.
        if (config == null)
        {
            Debug.LogError("RateAppConfig not found in PlatformConstants");
        }
        else
        {
            CreditGrant = config.CreditIncentive;
            if (CreditTextField != null)
            {
                CreditTextField.text = CreditGrant.ToString() + " Credits";
            }
        }

        foreach (tk2dUIItem starButton in StarButtons)
        {
            starButton.OnClickUIItem += starButton_OnClickUIItem;
        }
        SubmitButton.OnClick += SubmitButton_OnClick;
        CloseButton.OnClick += CloseButton_OnClick;
    }

    private void starButton_OnClickUIItem(tk2dUIItem starButton)
    {
        int index = StarButtons.IndexOf(starButton);
        if (index < 0)
        {
            return;
        }

        // Stars fill up to the clicked one. For example, the third button (index 2) gives rating 3
        // and fills images 0 to 2.
        SelectedStarRating = index + 1;
        for (int j = 0; j < StarImages.Count; j++)
        {
            string sprite = "rateapp_star";
            if (j <= index)
            {
                sprite = "rateapp_star_fun";
            }
            StarImages[j].SetSprite(sprite);
        }

        EnableSubmitButton(true);
    }

    void CloseButton_OnClick()
    {
        Close();
    }

    void SubmitButton_OnClick()
    {
        // only continute if star was selected
        if (SelectedStarRating < 0)
        {
            return;
        }

        // log player state
        var logData = StatsManager.Instance.BuildPlayerStateStats();
        logData["starRating"] = SelectedStarRating.ToString();
        StatsManager.Instance.LogEvent("rateDialogStarClicked", logData);

        // grant credit
        if (CreditGrant > 0)
        {
            UserManager.Instance.User.Credits += CreditGrant;
        }
        UserManager.Instance.User.SetDate("LastRatingDate", DateTime.UtcNow);

        UILogic uiLogic = (UILogic)GameObject.FindObjectOfType(typeof(UILogic));

        // show follow on dialog
        if (SelectedStarRating == 5)
        {
            string testType1 = "RateAppDialog_Step2A";
            string testType2 = "RateAppDialog_Step2C";
            // The second variant is the default; a positive RateApp_Bonus experiment value
            // switches to the first.
            string dialogName = testType2;
            if (UserManager.Instance.GetExperiment("RateApp_Bonus") > 0)
            {
                dialogName = testType1;
            }

            var dialog = uiLogic.DialogManager.CreateAndQueueDialog<RateAppDialogV2FiveStar>(dialogName);
            dialog.OnClosed = OnClose;
        }
        else
        {
            var dialog = uiLogic.DialogManager.CreateAndQueueDialog<RateAppDialogV2LowStar>("RateAppDialog_Step2B");
            dialog.OnClose = OnClose;
        }
        // Cleared after the hand-off, so the Close call below does not run the callback early; the
        // follow-on dialog runs it when it closes.
        OnClose = null;

        Close();
    }

    public override void Close()
    {
        foreach (tk2dUIItem starButton in StarButtons)
        {
            starButton.OnClickUIItem -= starButton_OnClickUIItem;
        }
        SubmitButton.OnClick -= SubmitButton_OnClick;
        CloseButton.OnClick -= CloseButton_OnClick;

        // When closing without submitting, the callback runs here and is cleared so it runs at
        // most once.
        if (OnClose != null)
        {
            OnClose();
            OnClose = null;
        }

        base.Close();
    }

    /// <summary>
    /// Turning off the BoxCollider is what actually blocks clicks; the sprite swap only changes the
    /// look.
    /// </summary>
    private void EnableSubmitButton(bool enabled)
    {
        BoxCollider collider = SubmitButton.GetComponent<BoxCollider>();
        if (collider != null)
        {
            collider.enabled = enabled;
        }

        string spriteName = "ui_button_chrome_green";
        if (!enabled)
        {
            spriteName = "ui_button_chrome_gray";
        }
        SubmitButtonImage.SetSprite(spriteName);
    }

    /// <summary>
    /// A date stored under RateAppIncentive plus the game version is set when review credits are
    /// granted, which keeps the prompt from showing again for this version.
    /// </summary>
    public static bool CanShowThisVersion()
    {
        // must be first time showing this version
        return (UserManager.Instance.User.GetDate("RateAppIncentive" + PlatformConstants.GAME_VERSION) == null);
    }

    /// <summary>
    /// Every condition must hold: a multiplier of at least 10, no incentive yet for this version,
    /// no earlier rating or one at least 7 days old, and at least 3 counted session days. For
    /// example, a 12x win, a rating 8 days ago and 3 days gives true.
    /// </summary>
    public static bool CanShowFromMultiplier(double winMultiplier)
    {
        if (winMultiplier >= 10)
        {
            if (CanShowThisVersion())
            {
                if (UserManager.Instance.User.GetDate("LastRatingDate") == null ||
                    (DateTime.UtcNow - (DateTime) UserManager.Instance.User.GetDate("LastRatingDate")).TotalDays >= 7)
                {
                    if (UserManager.Instance.User.GetResource("RatingSessionDays").Count >= 3)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
