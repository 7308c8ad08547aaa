/*
 * Manages the lobby's sale button. A polling coroutine shows or hides it, swaps its image and
 * updates its countdown once a second from the sale manager's active sale. At start, if a sale is
 * running and no special offer is current, it also opens the sale dialog, but at most once per the
 * sale's lobby-dialog cooldown. That cooldown is tracked by a per-sale timestamp stored on the
 * user. Clicking the button opens the same dialog on demand.
 */
using System;
using UnityEngine;
using System.Collections;
using DataUtils;
using Engine;

public class SaleLobbyLogic : MonoBehaviour
{

    public tk2dUIItem SaleButton;
    public tk2dSprite SaleImage;
    public tk2dTextMesh SaleTimer;

    UILogic UI { get; set; }

    /// <summary>
    /// Start runs as a coroutine so that it can wait until the end of the frame before initialising
    /// the dialog.
    /// </summary>
    IEnumerator Start()
    {

        UI = FindObjectOfType<UILogic>();

        if (SaleButton != null)
        {
            SaleButton.OnClick += SaleButton_OnClick;
        }
        // The poll makes its first check immediately, before the dialog decision below.
        StartCoroutine(SaleCheckCoroutine());

        var sale = SaleManager.Instance.ActiveSale;
        if (SpecialOfferDialog.CurrentOffer == null && sale != null)
        {
            // The sale incentive is recreated whenever a sale is live and no offer is current,
            // even while the dialog is in cooldown.
            IncentiveManager.Instance.FlushAndCreateSaleIncentive();

            var saleTimestamps = UserManager.Instance.User.SaleTimestamps;
            var saleLobbyDialogKey = sale.Key + "_LobbyDialog";
            // The dialog opens when no timestamp is stored under the sale's key plus
            // "_LobbyDialog" or the cooldown has passed; with a 24-hour cooldown, a stamp from 25
            // hours ago opens it again.
            if (!saleTimestamps.ContainsKey(saleLobbyDialogKey) || DateTime.UtcNow - saleTimestamps[saleLobbyDialogKey] >= sale.LobbyDialogCooldown)
            {
                var saleDialogInstance = UI.ShowSaleDialog();
                if (saleDialogInstance != null)
                {
                    // Initialize is deferred until the end of the frame after the dialog is shown.
                    yield return new WaitForEndOfFrame();
                    saleDialogInstance.Initialize(PurchaseDialog_OnPurchaseComplete);
                }

                // The timestamp is written even when ShowSaleDialog returned null, so the cooldown
                // restarts either way.
                saleTimestamps[saleLobbyDialogKey] = DateTime.UtcNow;
            }
        }
        else
        if (sale == null)
        {
            // With no sale the button is hidden; if a special offer blocked the dialog while a
            // sale runs, the button is left as the poll set it.
            if (SaleButton != null)
            {
                if (SaleButton != null)
                {
                    SaleButton.gameObject.SetActive(false);
                }
            }
        }

    }

    void SaleButton_OnClick()
    {

        var saleDialogInstance = UI.ShowSaleDialog();
        if (saleDialogInstance != null)
        {
            saleDialogInstance.Initialize(PurchaseDialog_OnPurchaseComplete);
        }

    }

    void PurchaseDialog_OnPurchaseComplete(object sender, EventArgs e)
    {
        // Completion needs no action here; the handler is only passed to Initialize.
        return;
    }

    /// <summary>
    /// Loops once a second for as long as the object is active, re-evaluating the active sale on
    /// each pass.
    /// </summary>
    IEnumerator SaleCheckCoroutine()
    {

        while (true)
        {

            if (SaleManager.Instance.ActiveSale != null)
            {
                // Enable
                if (SaleButton != null)
                {
                    if (!SaleButton.gameObject.activeSelf)
                    {
                        SaleButton.gameObject.SetActive(true);
                    }
                }

                // Update image
                if (SaleImage != null)
                {
                    // A sale with a zero-length duration uses the image without a timer.
                    if (SaleManager.Instance.ActiveSale.Duration.TotalSeconds == 0)
                    {
                        SaleImage.SetSprite("CarouselSaleNoTimer");
                    }
                    else
                    {
                        SaleImage.SetSprite("CarouselSale");
                    }
                }

                // Update timer
                if (SaleTimer != null)
                {
                    var remainString = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);
                    // An empty remaining-time string hides the timer, and the text is rewritten
                    // and committed only when it changes, not on every pass.
                    SaleTimer.gameObject.SetActive(!string.IsNullOrEmpty(remainString));

                    if (SaleTimer.gameObject.activeSelf)
                    {
                        if (remainString != SaleTimer.text)
                        {
                            SaleTimer.text = remainString;
                            SaleTimer.Commit();
                        }
                    }
                }
            }
            else
            {
                // Disable
                if (SaleButton != null)
                {
                    if (SaleButton.gameObject.activeSelf)
                    {
                        SaleButton.gameObject.SetActive(false);
                    }
                }
            }

            yield return new WaitForSeconds(1);

        }

    }

}
