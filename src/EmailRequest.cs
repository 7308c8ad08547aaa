/*
 * Collects an email address for a one-time credit reward. Start clears the input and disables
 * submit, and each input event re-validates and enables submit only for a valid address. A valid
 * submit stores and logs the address, adds 1000 credits and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using System.Net.Mail;

public class EmailRequest : DialogView {

    public tk2dUITextInput EmailInputBox;
    public tk2dUIItem SubmitButton;

    void Start() {
        EmailInputBox.enabled = true;
        EmailInputBox.Text = string.Empty;

        EnableSendButton(false);

        StatsManager.Instance.QuickEvent("emailRequestDialogView");
    }
    
    private void SubmitButtonClick() {
        if (ValidateEmail()) {
            UserManager.Instance.User.Stats.RegisteredEmail = EmailInputBox.Text;
            
            StatsManager.Instance.LogEvent("emailRequestSubmit",
                    new Dictionary<string, object>() { { "email", UserManager.Instance.User.Stats.RegisteredEmail } });

            UserManager.Instance.User.Credits += 1000;
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "emailRequest", 1000d);

            Close();
        } else {
            this.EnableSendButton(false);
        }
    }

    public void ClearButtonPressed() {
        EmailInputBox.Text = string.Empty;
        EnableSendButton(false);
    }

    public void OnEmailInput() {
        EnableSendButton(ValidateEmail());
    }

    public bool ValidateEmail() {
        string s = EmailInputBox.Text;
        try {
            MailAddress address = new MailAddress(s);
            return !string.IsNullOrEmpty(address.Host) && address.Host.Contains(".") && address.Host.IndexOf(".") < address.Host.Length - 2;
        } catch (Exception) {
            return false;
        }       
    }

    /// <summary>
    /// Turning the collider off blocks clicks, not just the look, so an invalid address cannot be
    /// submitted.
    /// </summary>
    private void EnableSendButton(bool enable) {
        string spriteName = enable ? "ui_button_chrome_green" : "ui_button_chrome_gray";

        SubmitButton.GetComponent<Collider>().enabled = enable;

        tk2dSlicedSprite buttonSprite = SubmitButton.GetComponentInChildren<tk2dSlicedSprite>();
        if (buttonSprite) {
            buttonSprite.SetSprite(spriteName);
        }
    }
}
