/*
 * Shows one purchase status dialog and switches between waiting, success and error messages by
 * calling Show, which activates the object and sets the text and which buttons are visible.
 * TimesShown counts every Show call of any kind, and ShowError reads it to decide when to offer
 * customer support. The close button only hides the object, so the same instance and its count
 * carry over to later purchases. The support button sends a payment-failure email payload built
 * from SelectedPackage, the current UTC time and the local time zone.
 */
using UnityEngine;
using System;

public class PurchaseMessageDialog : MonoBehaviour
{
    public const string DefaultWaitingText = "Waiting for purchase data...";
    public const string DefaultSuccessText = "Purchase Successful! Good luck!";
    public const string DefaultErrorText = "We were unable to process your order at this time. Please check your internet connection or try again in 30 minutes.";
    public const string DefaultError2Text = "We were unable to process your order at this time. Please check your internet connection or try again in 30 minutes.  For additional support, please contact customer service.";

    public tk2dUIItem CustomerSupportButton;
    public tk2dUIItem CloseButton;
    public tk2dTextMesh Text;

    /// <summary>
    /// Goes up on every Show, including success and waiting, and is never reset here, so it counts
    /// showings over this instance's lifetime.
    /// </summary>
    public int TimesShown { get; private set; }
    private string SelectedPackage { get; set; }

    // Use this for initialization
    void Start()
    {
        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }
        if (CustomerSupportButton != null)
        {
            CustomerSupportButton.OnClick += CustomerSupportButton_OnClick;
        }
    }

    void CloseButton_OnClick()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// packageId is accepted but not used in this method.
    /// </summary>
    public void Show(string text, string packageId, bool showCloseButton, bool showCustomerSupportButton)
    {
        gameObject.SetActive(true);

        TimesShown++;

        if (Text != null)
        {
            Text.text = text;
        }
        // Button visibility is set on every call, so a previous call's choice never carries over.
        if (CloseButton != null)
        {
            CloseButton.gameObject.SetActive(showCloseButton);
        }
        if (CustomerSupportButton != null)
        {
            CustomerSupportButton.gameObject.SetActive(showCustomerSupportButton);
        }
    }

    public void ShowSuccess()
    {
        Show(DefaultSuccessText, null, true, false);
    }
    public void ShowWaiting()
    {
        Show(DefaultWaitingText, null, false, false);
    }
    /// <summary>
    /// The check happens before Show adds one to the count. For example, after a waiting, an error
    /// and a success showing, TimesShown is 3, so this error gets the longer text and the support
    /// button.
    /// </summary>
    public void ShowError(string packageId)
    {
        bool showCustomerSupportButton = TimesShown >= 3;
        string text = showCustomerSupportButton ? DefaultError2Text : DefaultErrorText;
        Show(text, packageId, true, showCustomerSupportButton);
    }

    void CustomerSupportButton_OnClick()
    {
        // The first attempt includes the standard name of the current time zone.
        try
        {
            UserManager.Instance.InvokeSupportEmail("PaymentFailure",
                new PurchaseFailedPayload
                {
                    PackageName = SelectedPackage, PurchaseTime = DateTime.UtcNow, TimeZone = TimeZone.CurrentTimeZone.StandardName
                });
        }
        catch (Exception)
        {
            // If the first attempt throws, the email is sent again with an empty time zone and
            // everything else the same.
            UserManager.Instance.InvokeSupportEmail("PaymentFailure", 
                new PurchaseFailedPayload
                {
                    PackageName = SelectedPackage, PurchaseTime = DateTime.UtcNow, TimeZone = String.Empty
                });
        }
    }
}
