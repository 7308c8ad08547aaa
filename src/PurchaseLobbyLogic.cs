/*
 * Wires the lobby's buy-credits button to the purchase dialog and passes the dialog's results on
 * through the OnPurchaseComplete and OnPurchaseClose actions. When a long button variant is
 * assigned, it takes the click handler, the short one is hidden, and both get yellow sprites.
 * Other scripts on the object, such as the VIP lobby logic, subscribe to the two actions.
 */
using UnityEngine;
using System;
using DataUtils;
using Engine;

public class PurchaseLobbyLogic : MonoBehaviour
{

	public tk2dUIItem PurchaseButton;
    public tk2dUIItem PurchaseButtonLong;

    public GameObject OptionalScaledParent;

    public Action OnPurchaseComplete { get; set; }

    public Action OnPurchaseClose { get; set; }

    UILogic UI { get; set; }

    void Start()
    {

        // The UI is looked up once here and used by every later click.
        UI = FindObjectOfType<UILogic>();

        // Exactly one of the two buttons is shown and given the click handler, so a click opens
        // one dialog.
        if (PurchaseButtonLong != null)
        {
            PurchaseButtonLong.OnClick += PurchaseButton_OnClick;
            PurchaseButtonLong.gameObject.SetActive(true);

            this.PurchaseButton.gameObject.SetActive(false);

        }
        else
        {

            this.PurchaseButton.OnClick += PurchaseButton_OnClick;
            this.PurchaseButton.gameObject.SetActive(true);

        }

        // Quick-fix to make buy buttons yellow on second VIP Lobby
        if (PurchaseButtonLong != null)
        {
            // Only the first tk2dSprite found under each button is recoloured, by sprite name.
            tk2dSprite[] buyButtonsNormal = this.PurchaseButton.GetComponentsInChildren<tk2dSprite>();
            if (buyButtonsNormal != null && buyButtonsNormal.Length > 0)
            {
                tk2dSprite buyButtonNormal = buyButtonsNormal[0];
                buyButtonNormal.SetSprite("ui_top_button_buycredits_yellow");
            }

            if (PurchaseButtonLong != null)
            {
                tk2dSprite[] buyButtonsLong = this.PurchaseButtonLong.GetComponentsInChildren<tk2dSprite>();
                if (buyButtonsLong != null && buyButtonsLong.Length > 0)
                {
                    tk2dSprite buyButtonLong = buyButtonsLong[0];
                    buyButtonLong.SetSprite("ui_top_button_buycredits_yellow_long");
                }
            }
        }

    }

    void PurchaseButton_OnClick()
    {
        // Simple purchase
        VIPPurchaseDialog dialog = UI.ShowPurchaseDialog("lobby", string.Empty);
        // When ShowPurchaseDialog returns null, the click does nothing.
        if (dialog == null) { return; }
        dialog.OnPurchaseComplete += new EventHandler(PurchaseDialog_OnPurchaseComplete);
        // On close, the completion handler is detached before the close is reported, so each click
        // adds and removes it exactly once on that dialog.
        dialog.OnCloseEvent += (object s, EventArgs e) =>
        {
            dialog.OnPurchaseComplete -= PurchaseDialog_OnPurchaseComplete;
            PurchaseDialog_OnClose(null, EventArgs.Empty);
        };
    }
    
    void PurchaseDialog_OnClose(object sender, EventArgs e)
    {

        if (OnPurchaseClose != null)
        {
            OnPurchaseClose();
        }

    }
    
    void PurchaseDialog_OnPurchaseComplete(object sender, EventArgs e)
    {

        if (OnPurchaseComplete != null)
        {
            OnPurchaseComplete();
        }

    }


}
