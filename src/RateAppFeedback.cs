/*
 * Feedback prompt with OK and close buttons. OK raises OnOKButton and close raises OnClose after
 * logging a cancel, and both then close the dialog. The text comes from GameStrings in Start.
 */
using System;
using UnityEngine;

public class RateAppFeedback : DialogView
{
    public tk2dUIItem CloseButton;
    public tk2dUIItem OKButton;
    public event System.Action OnClose;
    public event System.Action OnOKButton;

    public tk2dTextMesh TextContent;

    // Use this for initialization
    void Start()
    {
        CloseButton.OnClick += CloseButton_OnClick;
        OKButton.OnClick += OKButton_OnClick;

        TextContent.text = GameStrings.RateAppFeedbackText;
        TextContent.Commit();
    }

    void OKButton_OnClick()
    {
        if (OnOKButton != null)
        {
            OnOKButton();
        }
        Close();
    }

    /// <summary>
    /// Only the close path logs an event; OK closes without logging here.
    /// </summary>
    void CloseButton_OnClick()
    {
        StatsManager.Instance.LogEvent("emailFeedbackRequestDialogCancel", StatsManager.Instance.BuildPlayerStateStats());

        if (OnClose != null)
        {
            OnClose();
        }
        Close();
    }
}
