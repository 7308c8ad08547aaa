/*
 * Older rating prompt with a row of star buttons and a close button. Start wires each star to
 * report its 1-based rating through OnStar. Closing reports through OnClose after logging a cancel
 * event.
 */
using System;
using UnityEngine;

public class RateAppDialog : DialogView
{
    public tk2dUIItem[] StarButton;
    public tk2dUIItem CloseButton;
    public tk2dTextMesh TextContent;

    public event Action OnClose;
    public event Action<int> OnStar;

    void Start()
    {
        CloseButton.OnClick += CloseButton_OnClick;
        for (int i = 0; i < StarButton.Length; i++)
        {
            tk2dUIItem item = StarButton[i];
            // A fresh local is captured for each iteration, so each lambda reports its own rating.
            // For example, the third button reports 3.
            int index = i + 1;
            item.OnClick += () =>
                                {
                                    // Star clicks do nothing, not even close, when OnStar has no
                                    // subscribers.
                                    if (OnStar != null)
                                    {
                                        Close();
                                        OnStar(index);
                                    }
                                };

        }

        TextContent.text = GameStrings.RateAppDialogText;
        TextContent.Commit();
    }

    void CloseButton_OnClick()
    {
        StatsManager.Instance.LogEvent("rateDialogCancel", StatsManager.Instance.BuildPlayerStateStats());

        if (OnClose != null)
        {
            OnClose();
        }
        Close();
    }
}
