/*
 * Second step for five-star ratings. It offers review credits, opens the configured rating URL on
 * accept and calls OnClosed once when it closes. Accepting grants credits, stamps the per-version
 * incentive date, logs the event and saves the user before leaving for the URL.
 */
using System;
using UnityEngine;

public class RateAppDialogV2FiveStar : DialogView
{
    public tk2dTextMesh CreditTextField;
    public tk2dUIItem DeclineButton;
    public tk2dUIItem AcceptButton;

    public Action OnClosed { get; set; }

    private double CreditGrant { get; set; }
    private string RateAppURL { get; set; }

    void Start()
    {
        StatsManager.Instance.LogEvent("reviewRequestDialogView", StatsManager.Instance.BuildPlayerStateStats());

        var config = PlatformConstants.GetConfig<RateAppConfig>();
        if (config != null)
        {
            if (CreditTextField != null)
            {
                // CreditGrant is only read from config when the credit text field exists; without
                // it, accepting grants nothing and does not stamp the date.
                CreditGrant = config.CreditReviewIncentive;
                CreditTextField.text = CreditGrant.ToString() + " Credits";
            }
            RateAppURL = config.Url;
        }

        AcceptButton.OnClick += AcceptButton_OnClick;
        DeclineButton.OnClick += DeclineButton_OnClick;
    }

    void DeclineButton_OnClick()
    {
        Close();
    }

    void AcceptButton_OnClick()
    {
        // grant credit
        if (CreditGrant > 0)
        {
            UserManager.Instance.User.Credits += CreditGrant;
            // This stamp makes RateAppDialogV2.CanShowThisVersion return false for this game
            // version.
            UserManager.Instance.User.SetDate("RateAppIncentive" + PlatformConstants.GAME_VERSION, DateTime.UtcNow);
        }

        StatsManager.Instance.LogEvent("reviewRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats());
        // The user is saved before the URL opens, so the grant is stored even if the app loses
        // focus.
        UserManager.Instance.Save(true);

        if (!string.IsNullOrEmpty(RateAppURL))
        {
            Application.OpenURL(RateAppURL);
        }

        Close();
    }

    public override void Close()
    {
        AcceptButton.OnClick -= AcceptButton_OnClick;
        DeclineButton.OnClick -= DeclineButton_OnClick;

        if (OnClosed != null)
        {
            OnClosed();
            OnClosed = null; 
        }

        base.Close();
    }
}
