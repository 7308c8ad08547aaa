/*
 * Displays the first package on the SpecialOffers page with a computed discount and old price, and
 * on purchase hands it to a queued VIP purchase dialog. Closing by either button stores the
 * current UTC time under LastViewedKey and saves the user. LastViewed reads that time back and
 * returns DateTime.MinValue when the offer was never viewed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Holoville.HOTween;
using Engine;

public class SpecialOfferDialog : DialogView
{
	public event Action OnClosed;

	// Inspector variables
	public const string LastViewedKey = "SpecialOfferViewed";

	public Transform scaleRoot;
	public tk2dTextMesh PercentageDiscount;
	public tk2dTextMesh PercentageDiscountShadow;
	public tk2dUIItem CloseButton;
	public tk2dUIItem PurchaseButton;

	public tk2dTextMesh CreditAmount;
	public tk2dTextMesh WasDollarCost;
	public tk2dTextMesh WasCentCost;
	
	public tk2dTextMesh NowDollarCost;
	public tk2dTextMesh NowDollarCostShadow;
	
	public tk2dTextMesh NowCentCost;
	public tk2dTextMesh NowCentCostShadow;
		
	private EventHandler ExternalOnPurchaseComplete;

	private CreditPackage Package;

	public static DateTime LastViewed
	{
		get {
			DateTime? lastViewed = UserManager.Instance.User.GetDate(LastViewedKey);
			return lastViewed.HasValue ? lastViewed.Value : DateTime.MinValue;
		}
	}
	
	public static CreditPackage CurrentOffer {
		get {
			// Null when the page has no packages.
			return PlatformConstants.PurchaseManager.GetPackagesForPage<CreditPackage>("SpecialOffers").FirstOrDefault();
		}
	}
	
	private void Start()
	{
		Package = CurrentOffer;
		
		// BaseScaleFactor is the markup of the old price over the current one: a factor of 1.0
		// gives 1/2, shown as 50 after flooring.
		float discount = Package.BaseScaleFactor / (1 + Package.BaseScaleFactor);
		PercentageDiscount.text = PercentageDiscountShadow.text = string.Format("{0:n0}", Mathf.Floor(discount * 100));
		PercentageDiscount.Commit();	

		// Register event handlers
		CloseButton.OnClick += CloseButton_OnClick;	
		PurchaseButton.OnClick += PurchaseButton_OnClick;
		
		CreditAmount.text = string.Format("{0:n0}", Package.Quantity);
		CreditAmount.Commit();

		// The old price in cents is rounded to a whole dollar and then made to end in .99. A price
		// of 499 with factor 1.0 gives 998 cents, which rounds to $10; minus a cent is 999, shown
		// as $9 and .99.
		float wasCents = (Mathf.Round(Package.Price * (1 + Package.BaseScaleFactor) / 100f) - .01f) * 100;
		WasDollarCost.text = string.Format("${0:n0}", Mathf.Floor(wasCents / 100));
		WasDollarCost.Commit();

		WasCentCost.text = string.Format(".{0:00}", wasCents % 100);	
		WasCentCost.Commit();	
				
		NowDollarCost.text = NowDollarCostShadow.text = string.Format("${0:n0}", Mathf.Floor(Package.Price / 100f));
		NowDollarCost.Commit();
		
		// Price is in cents, so 499 splits into $4 and .99.
		NowCentCost.text = NowCentCostShadow.text = string.Format(".{0:00}", Package.Price % 100);
		NowCentCost.Commit();
			
		Vector3 scale = scaleRoot.localScale;
		scaleRoot.localScale = Vector3.zero;
		HOTween.To(scaleRoot, .5f, new TweenParms().Prop("localScale", scale));
	}

	public void Initialize(EventHandler onPurchaseComplete)
	{
		ExternalOnPurchaseComplete = onPurchaseComplete;
	}
	
	public void PurchaseButton_OnClick()
	{		
		UILogic uiLogic = (UILogic) FindObjectOfType(typeof(UILogic));
		var purchaseDialog = uiLogic.DialogManager.CreateDialog<VIPPurchaseDialog>("VIPPurchaseDialog");
		purchaseDialog.InitializeForExternalPurchase("SpecialOffer_" + Package.Name);
		uiLogic.DialogManager.Queue(purchaseDialog, true);

		// The purchase dialog is queued before the purchase starts; this dialog then closes, which
		// records the view time.
		purchaseDialog.OnPurchaseComplete += ExternalOnPurchaseComplete;
		purchaseDialog.ExternalPurchase(Package, false);

		Close();
	}
	
	public override void Close ()
	{
		UserManager.Instance.User.SetDate(LastViewedKey, DateTime.UtcNow);
                UserManager.Instance.Save (true);
		if (OnClosed != null)
		{
			OnClosed();
		}
		base.Close();
	}

	private void CloseButton_OnClick()
	{
		Close();
	}
}
