/*
 * Offers two credit packages when the player runs out of credits, with optional watch-to-earn and
 * see-more paths. Init must run before a slot button is clicked: it finds the user's VIP tier,
 * gets two packages for "OutOfCreditsPage", puts the larger quantity in slot 1, and fills prices,
 * sale strikethroughs and sweetener counts. A slot click passes its package to a newly queued
 * VIPPurchaseDialog that reports completion to the callback given to Init, then closes this
 * dialog. The X path may queue a cross-promo dialog, and every close path ends by raising OnClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using TranslationTools;

public class OutOfCreditsDialogV2 : DialogView 
{
    public tk2dTextMesh Title;
    public tk2dTextMesh Description;
    public tk2dTextMesh Slot1Text;
    public tk2dTextMesh Slot2Text;
    public tk2dTextMesh Slot3Text;
    public tk2dTextMesh CrossedOffText1;
    public GameObject SaleSprite1;
    public tk2dTextMesh CrossedOffText2;
    public GameObject SaleSprite2;
    public tk2dTextMesh MysterySpins1;
    public tk2dTextMesh MysterySpins2;
    public GameObject MysterySpinPanel1;
    public GameObject MysterySpinPanel2;
    public tk2dUIItem Slot1Button;
    public tk2dUIItem Slot2Button;
    public tk2dUIItem WTEButton;
    public tk2dUIItem SeeMoreButton;
    public tk2dUIItem XButton;
    /// <summary>
    /// Raised after Close by both CloseDialog and ExitDialog; as a plain delegate field, assigning
    /// it replaces any earlier listener.
    /// </summary>
    public System.Action OnClose;

    /// <summary>
    /// Kept from Init and attached to each VIPPurchaseDialog opened from a slot button, so the
    /// caller hears about purchases made there.
    /// </summary>
    private EventHandler ExternalOnPurchaseComplete;
    private VIPPackage Package1;
    private VIPPackage Package2;

	private void Start()
	{
        // XButton and WTEButton are optional in the layout; the slot and see-more buttons are
        // required.
        if (XButton != null)
        {
            XButton.OnClick += XButton_Click;
        }

        Slot1Button.OnClick += SlotButton1_Click;
        Slot2Button.OnClick += SlotButton2_Click;
        SeeMoreButton.OnClick += SeeMoreButton_Click;

        if (WTEButton != null)
        {
            WTEButton.OnClick += WatchButton_OnClick;
            AdManager.Instance.LogEvent("watchToEarnButtonImpression", "OOCDialog");
        }
	}

    public virtual void Init(EventHandler onPurchaseComplete)
    {
        ExternalOnPurchaseComplete = onPurchaseComplete;

        VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
        if (config == null)
        {
            throw new InvalidOperationException("Unable to show VIP Purchase dialog as no VIPConfig exists in PlatformConstants");
        }

        int vipTier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User, config.Tiers);

        // Two packages are requested and indexed at 0 and 1 with no count check, so a list shorter
        // than two throws here.
        List<CreditPackage> credPackages = PlatformConstants.PurchaseManager.GetPackagesForPage<CreditPackage>("OutOfCreditsPage", 2);
        List<VIPPackage> packages = config.GetPackages(vipTier, credPackages);
        Package1 = packages[0];
        Package2 = packages[1];
        // flip if cred2 > cred1
        if (Package2.Quantity > Package1.Quantity)
        {
            VIPPackage temp = Package1;
            Package1 = Package2;
            Package2 = temp;
        }

        tk2dTextMesh priceText1 = Slot1Button.GetComponentInChildren<tk2dTextMesh>();
        // A positive DisplayHighCost marks a sale, shown as a crossed-off old price with the sale
        // sprite; zero or less hides the sprite.
        if (Package1.DisplayHighCost > 0)
        {
            CrossedOffText1.text = "$" + string.Format("{0:0.00}", Package1.DisplayHighCost / 100);
            SaleSprite1.gameObject.SetActive(true);
        }
        else
        {
            SaleSprite1.gameObject.SetActive(false);
        }
        // Prices are divided by 100 before display, so stored values are treated as cents, e.g.
        // 500 shows as "$5.00".
        priceText1.text = "$" + string.Format("{0:0.00}", Package1.Price / 100);
        Slot1Text.text = string.Format("{0:N0}", Package1.Quantity);
        Slot1Text.Commit();

        tk2dTextMesh priceText2 = Slot2Button.GetComponentInChildren<tk2dTextMesh>();
        if (Package2.DisplayHighCost > 0)
        {
            CrossedOffText2.text = "$" + string.Format("{0:0.00}", Package2.DisplayHighCost / 100);
            SaleSprite2.gameObject.SetActive(true);
        }
        else
        {
            SaleSprite2.gameObject.SetActive(false);
        }
        priceText2.text = "$" + string.Format("{0:0.00}", Package2.Price / 100);
        Slot2Text.text = string.Format("{0:N0}", Package2.Quantity);
        Slot2Text.Commit();

        if (Slot3Text != null)
        {
            // Slot 3 shows the ad reward from the IncentAdManager config, only when that label
            // exists in the layout.
            int chunkSize = AdManager.Instance.IncentAdManager.Config.Reward;
            Slot3Text.text = Util.CreditFormat(chunkSize);
        }

        if (MysterySpins1 != null && MysterySpinPanel1 != null)
        {
            // Hidden first so the panel stays off unless a "PurchaseSweetenerToken" grant is
            // found; its count is then shown as "+N".
            MysterySpinPanel1.SetActive(false);
            if (Package1.ResourceGrants != null && Package1.ResourceGrants.Count > 0)
            {
                Resource token1 = Package1.ResourceGrants.Find(r => r.Name == "PurchaseSweetenerToken");
                if (token1 != null)
                {
                    MysterySpinPanel1.SetActive(true);
                    MysterySpins1.text = "+" + token1.Count;
                }
            }
        }

        if (MysterySpins2 != null && MysterySpinPanel2 != null)
        {
            MysterySpinPanel2.SetActive(false);
            if (Package2.ResourceGrants != null && Package2.ResourceGrants.Count > 0)
            {
                Resource token2 = Package2.ResourceGrants.Find(r => r.Name == "PurchaseSweetenerToken");
                if (token2 != null)
                {
                    MysterySpinPanel2.SetActive(true);
                    MysterySpins2.text = "+" + token2.Count;
                }
            }
        }
    }

    private void XButton_Click()
    {
        ExitDialog();
    }

	private void SlotButton1_Click()
	{
		UILogic UL = (UILogic)FindObjectOfType(typeof(UILogic));
		VIPPurchaseDialog vipDialog = UL.DialogManager.CreateDialog <VIPPurchaseDialog>("VIPPurchaseDialog");
        // The purchase dialog is queued and given package 1 before this dialog closes, so OnClose
        // fires after the purchase flow has started.
        vipDialog.InitializeForExternalPurchase("ooCreditsDialogV2");
        vipDialog.OnPurchaseComplete += ExternalOnPurchaseComplete;
        UL.DialogManager.Queue(vipDialog, true);
        vipDialog.ExternalPurchase(Package1, true);
        CloseDialog();
    }

    private void SlotButton2_Click()
    {
        UILogic UL = (UILogic)FindObjectOfType(typeof(UILogic));
        VIPPurchaseDialog vipDialog = UL.DialogManager.CreateDialog <VIPPurchaseDialog>("VIPPurchaseDialog");
        vipDialog.InitializeForExternalPurchase("ooCreditsDialogV2");
        vipDialog.OnPurchaseComplete += ExternalOnPurchaseComplete;
        UL.DialogManager.Queue(vipDialog, true);
        vipDialog.ExternalPurchase(Package2, true);

        CloseDialog();
    }

    private void SeeMoreButton_Click()
    {
        // Closes and notifies first, then opens the full purchase dialog with the same source name
        // used by the slot buttons.
        CloseDialog();
        UILogic UL = (UILogic)FindObjectOfType(typeof(UILogic));
        UL.ShowPurchaseDialog("ooCreditsDialogV2", string.Empty);
    }

    private void WatchButton_OnClick()
    {
        CloseDialog();
        UILogic UL = (UILogic)FindObjectOfType(typeof(UILogic));
        WatchToEarnDialog wteDialog = UL.DialogManager.CreateDialog<WatchToEarnDialog>("WatchToEarnDialog");
        wteDialog.Init("OOCDialog", true);
        UL.DialogManager.Queue(wteDialog, false);
    }

    /// <summary>
    /// Close path for purchase, see-more and watch-to-earn: close and notify with no cross-promo.
    /// </summary>
    protected void CloseDialog()
    {
        Close();

        if (OnClose != null)
        {
            OnClose();
        }
    }

    protected void ExitDialog()
    {
        Close();

        // Used by the X button; a cross-promo is queued only when the "XPromoOOCDialog" experiment
        // is nonzero and a CrossPromoDialog image has been loaded.
        if (UserManager.Instance.GetExperiment("XPromoOOCDialog") != 0 && CrossPromoDialog.CrossPromoImage != null)
        {
            // Show Cross-Promo Dialog
            UILogic UL = (UILogic)FindObjectOfType(typeof(UILogic));
            CrossPromoDialog crossDialog = UL.DialogManager.CreateDialog<CrossPromoDialog>("XPromoDialog");
            crossDialog.Init("XPromoOOCDialog");
            UL.DialogManager.Queue(crossDialog, false);
        }

        if (OnClose != null)
        {
            OnClose();
        }
    }
}
