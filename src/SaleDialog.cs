/*
 * Shows the active sale. On Start it reads the sale and the user's VIP tier, fills one purchase
 * slot per button from the sale page packages, pops the panel in with a half-second scale tween
 * and logs a view. A once-a-second coroutine keeps the countdown current and closes the dialog
 * when no sale is active. A purchase click hands the chosen package to a queued VIP purchase
 * dialog, forwarding the handler given to Initialize, and closes; Close raises OnClosed before the
 * base close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Holoville.HOTween;
using Engine;

public class SaleDialog : DialogView
{
	public event Action OnClosed;

	// Inspector variables
	public Transform scaleRoot;
	public tk2dTextMesh PercentageDiscount;
	public tk2dTextMesh EndsInText;
	public tk2dTextMesh SaleTimer;
	public tk2dUIItem CloseButton;
	public tk2dSprite SaleText;
	
	public tk2dUIItem[] PurchaseButtons;
	public tk2dTextMesh[] CreditAmount;
	public tk2dTextMesh[] WasCost;
	public tk2dTextMesh[] NowCost;
	public tk2dTextMesh[] VIPPointText;
	
	/// <summary>
	/// Set by Initialize and forwarded to the purchase dialog created in OnPurchaseClick.
	/// </summary>
	private EventHandler ExternalOnPurchaseComplete;
	private List<VIPPackage> Packages;
	
	private void Start()
	{
		Sale activeSale = SaleManager.Instance.ActiveSale;
		PercentageDiscount.text = string.Format("{0}%", activeSale.PercentageDiscount * 100);
		PercentageDiscount.Commit();	

		// Register event handlers
		CloseButton.OnClick += CloseButton_OnClick;	
		
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		if (vipConfig == null)
		{
			throw new InvalidOperationException("Unable to show VIP Purchase dialog as no VIPConfig exists in PlatformConstants");
		}

		int vipTier = UserManager.Instance.User.CalculateVIPTier(vipConfig.Tiers);
		var packages = PlatformConstants.PurchaseManager.GetPackagesForPage<CreditPackage>("SalePage", 3);
		Packages = vipConfig.GetPackages(vipTier, packages);
		
		// Sorts cheapest first by whole price, so slot 0 gets the lowest price. Packages must hold
		// at least as many entries as PurchaseButtons, and CreditAmount, WasCost and NowCost are
		// indexed in parallel with it.
		Packages.Sort((p1, p2) => (int)p1.Price - (int)p2.Price);
		
		for (int i = 0; i < PurchaseButtons.Length; i++)
		{
			// Copied per iteration because a C# for-loop variable is shared by all lambdas;
			// without the copy every button would purchase index PurchaseButtons.Length.
			int capturedIndex = i;
			PurchaseButtons[i].OnClick += () => OnPurchaseClick(capturedIndex);

			var package = Packages[i];
			CreditAmount[i].text = string.Format("{0:N0}", package.Quantity);
			CreditAmount[i].Commit();
			
			// Prices are in cents, so a DisplayHighCost of 2999 shows WAS $29.99.
			WasCost[i].text = string.Format("WAS ${0:0.00}", (package.DisplayHighCost / 100f));
			WasCost[i].Commit();
			
			GenericButton nowCostButton = NowCost[i].gameObject.GetComponentInParent(typeof(GenericButton)) as GenericButton;
			nowCostButton.SetText(string.Format("${0:0.00}", package.Price / 100f));

			// VIPPointText may be shorter than the button list; slots beyond it show no VIP points
			// or sweetener line.
			if (i < VIPPointText.Length)
			{
				VIPConfig vipConf = PlatformConstants.GetConfig<VIPConfig>();
				
				VIPPointText[i].gameObject.SetActive(true);
				VIPPointText[i].text = string.Format("+{0:n0} VIP", vipConf.GetPointsEarned(package.Price));
				if (package.ResourceGrants != null) 
				{
					Resource sweetener = package.ResourceGrants.Find(t => t.Name == "PurchaseSweetenerToken");
					if (sweetener != null)
					{
						VIPPointText[i].text += "\n" + string.Format("+{0:n0} Mystery Spins", sweetener.Count);
					}
				}
			}
		}
					
		StartCoroutine(SaleCheckCoroutine());
		
		if (SaleText != null)
		{
			SaleText.SetSprite(activeSale.TitleGraphicOverride);
		}
		
		// The inspector scale is saved as the tween target and the root starts at zero, so the
		// panel grows to its designed size in 0.5 s.
		Vector3 scale = scaleRoot.localScale;
		scaleRoot.localScale = Vector3.zero;
		HOTween.To(scaleRoot, .5f, new TweenParms().Prop("localScale", scale));

		StatsManager.Instance.LogEvent("saleDialogView", new Dictionary<string, object>()
		                               { {"sale", activeSale.Key} });
	}

	public void Initialize(EventHandler onPurchaseComplete)
	{
		ExternalOnPurchaseComplete = onPurchaseComplete;
	}
	
	private IEnumerator SaleCheckCoroutine()
	{
		while (true)
		{
			if (SaleManager.Instance.ActiveSale != null)
			{
				string timeRemaining = SaleManager.Instance.FormatRemainingTime(SaleManager.Instance.ActiveSale);

				SaleTimer.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));
				
				if (EndsInText != null)
				{
					EndsInText.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));
				}
			
				// Only rewrites and commits the mesh when the text changed, avoiding a rebuild
				// every second.
				if (SaleTimer.gameObject.activeSelf && timeRemaining != SaleTimer.text)
				{
					SaleTimer.text = timeRemaining;
					SaleTimer.Commit();
				}
			}
			else
			{
				Close();
			}
			
			yield return new WaitForSeconds(1.0f);
		}
	}

	public void OnPurchaseClick(int idx)
	{
		Sale sale = SaleManager.Instance.ActiveSale;
		
		UILogic uiLogic = (UILogic) FindObjectOfType(typeof(UILogic));
		var purchaseDialog = uiLogic.DialogManager.CreateDialog<VIPPurchaseDialog>("VIPPurchaseDialog");
		purchaseDialog.InitializeForExternalPurchase(sale.Key);
		uiLogic.DialogManager.Queue(purchaseDialog, true);
		purchaseDialog.ExternalPurchase(Packages[idx], true);
		
		purchaseDialog.OnPurchaseComplete += ExternalOnPurchaseComplete;

		Close();
	}
	
	public override void Close ()
	{
		if (OnClosed != null)
		{
			OnClosed();
		}
		base.Close();
	}

	private void CloseButton_OnClick()
	{
		Close();

		Sale activeSale = SaleManager.Instance.ActiveSale;
		
		StatsManager.Instance.LogEvent("saleDialogCancel", new Dictionary<string, object>()
		                               { {"sale", activeSale != null ? activeSale.Key : "n/a"} });
	}
}
