/*
 * Second step for ratings under five stars. It offers to open a RateApp support email, logging
 * both the view and the accept. Either button closes it, and Close unsubscribes the buttons and
 * calls OnClose once.
 */
using System;
using UnityEngine;

public class RateAppDialogV2LowStar : DialogView
{
    public tk2dUIItem SendEmailButton;
    public tk2dUIItem DeclineButton;

    public Action OnClose;

    void Start()
    {
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogView", StatsManager.Instance.BuildPlayerStateStats());

        SendEmailButton.OnClick += SendEmailButton_OnClick;
        DeclineButton.OnClick += DeclineButton_OnClick;
    }

    void DeclineButton_OnClick()
    {
        Close();
    }

    void SendEmailButton_OnClick()
    {
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogAccept", StatsManager.Instance.BuildPlayerStateStats());
        UserManager.Instance.InvokeSupportEmail("RateApp");
        Close();
    }


    public override void Close()
    {
        SendEmailButton.OnClick -= SendEmailButton_OnClick;
        DeclineButton.OnClick -= DeclineButton_OnClick;

        if (OnClose != null)
        {
            OnClose();
            OnClose = null;
        }

        base.Close();
    }
}
