/*
 * Explains a purchase option and can open the purchase dialog. init stores where the dialog was
 * opened from and logs a view event with it. Close logs a close event with the same source. Buy
 * opens the shop through UILogic and then closes. Close is the single exit: it logs, unsubscribes
 * both button handlers and then calls the base DialogView close.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurchaseSweetenerDialog : DialogView
{
    public tk2dUIItem BuyButton;
    public tk2dUIItem CloseButton;
    public string Source;

    void Start()
    {
        if (BuyButton != null)
        {
            BuyButton.OnClick += BuyButton_OnClick;
        }
        if (CloseButton != null)
        {
            CloseButton.OnClick += CloseButton_OnClick;
        }
    }

    /// <summary>
    /// Call this before the dialog closes; otherwise the close event is logged with a null source.
    /// </summary>
    public void init(string source)
    {
        Source = source;
        
        StatsManager.Instance.LogEvent("mysterySpinsInfoDialogView",
                    new Dictionary<string, object> { { "Source", Source } }, false, 0, false, 0.0);
    }

    void CloseButton_OnClick()
    {
        Close();
    }

    void BuyButton_OnClick()
    {
        // If no UILogic is in the scene, the dialog still closes without opening the shop.
        UILogic uiLogic= FindObjectOfType<UILogic>();
        if (uiLogic!= null)
        {
            uiLogic.ShowPurchaseDialog("PurchaseSweetenerDialog", "mysterySpins");
        }

        Close();
    }

    public override void Close()
    {
        StatsManager.Instance.LogEvent("mysterySpinsInfoDialogClose",
                    new Dictionary<string, object> { { "Source", Source } }, false, 0, false, 0.0);

        // Handlers are removed before the base close runs, so a click during the close does not
        // run buy or close again.
        BuyButton.OnClick -= BuyButton_OnClick;
        CloseButton.OnClick -= CloseButton_OnClick;

        base.Close();
    }
}
