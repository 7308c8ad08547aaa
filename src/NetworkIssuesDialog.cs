/*
 * Shows a network problem notice whose OK button raises OnClose for any listener and then closes
 * the dialog.
 */
using System;
using UnityEngine;
using Engine;

public class NetworkIssuesDialog : DialogView {
    public tk2dUIItem OKButton;
    public event Action OnClose;

    private void Start()
    {
        OKButton.OnClick += OKButton_OnClick;
    }

    private void OKButton_OnClick()
    {
        if (OnClose != null)
        {
            OnClose();
        }

        base.Close();
    }
}
