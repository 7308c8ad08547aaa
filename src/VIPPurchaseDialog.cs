/*
 * Lists the main page's credit packages with the player's VIP tier applied, lets the player pick
 * one and buys it through the platform purchase manager. Start hooks the buttons, builds the list
 * and runs any purchase ExternalPurchase queued while the object was inactive. PurchaseCoroutine
 * holds Purchasing while the store works and sets Purchased on success; Update turns every button
 * on or off from these flags and the open panels. Success shows the celebration and any tier rise,
 * may start the sweetener spins, rebuilds the list and raises OnPurchaseComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

public class VIPPurchaseDialog : DialogView
{
	public const string PageName = "MainPage";
	/// <summary>
	/// Resource name in a package's grants that starts the sweetener spins.
	/// </summary>
	public const string SweetenerResource = "PurchaseSweetenerToken";

	public event EventHandler OnPurchaseComplete;
	public event EventHandler OnCloseEvent;

	// Inspector variables
	public tk2dUIItem CloseButton;
	public tk2dUIItem BuyButton;
	public Transform PackageRoot;
	public PurchaseButton PackageButtonPrefab;
	public float PackageSpacing = 40f;

	public tk2dTextMesh VIPTierText;
	public tk2dTextMesh VIPBonusText;
	public tk2dTextMesh VIPPointsText;
	public tk2dTextMesh VIPTierUpText;
	public GameObject SaleBanner;
	public tk2dTextMesh SaleBonusText;
	public tk2dTextMesh SaleTimerText;

	public PurchaseMessageDialog PurchaseMessage;
	public PurchaseCelebrationDialog PurchaseCelebration;

	// The sweetener variant plays the mystery spin wheels after a purchase that grants them
	public bool SweetenerVariant;

	private string Source = "unknown";
	private bool IsExternal;
	/// <summary>
	/// A package ExternalPurchase asked for while the object was inactive; Start buys it.
	/// </summary>
	private CreditPackage PendingPurchase;
	private bool Purchasing;
	private bool Purchased;
	/// <summary>
	/// Null until the first Update, so that first pass always applies the buttons' state.
	/// </summary>
	private bool? ButtonsEnabled;

	private List<CreditPackage> Packages = new List<CreditPackage>();
	private List<PurchaseButton> Buttons = new List<PurchaseButton>();
	private string SelectedID;
	private CreditPackage OfferedPackage;

	private void Awake()
	{
		if (PurchaseMessage != null)
		{
			PurchaseMessage.gameObject.SetActive(false);
		}
		if (PurchaseCelebration != null)
		{
			PurchaseCelebration.gameObject.SetActive(false);
		}
		if (VIPTierUpText != null)
		{
			VIPTierUpText.gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		if (CloseButton != null)
		{
			CloseButton.OnClick += CloseButton_OnClick;
		}
		if (BuyButton != null)
		{
			BuyButton.OnClick += BuyButton_OnClick;
		}
		if (PurchaseCelebration != null && PurchaseCelebration.CloseButton != null)
		{
			PurchaseCelebration.CloseButton.OnClick += Celebration_OnClose;
		}

		BuildPackages();

		if (SaleBanner != null)
		{
			StartCoroutine(SaleCheckCoroutine());
		}

		StatsManager.Instance.LogEvent("buyPageView", new Dictionary<string, object>
		{
			{"source", Source},
			{"external", IsExternal.ToString()},
			{"playerLevel", UserManager.Instance.User.Level.LevelNum.ToString()}
		});

		// Clearing the pending package before starting keeps it from being bought twice.
		if (PendingPurchase != null)
		{
			CreditPackage package = PendingPurchase;
			PendingPurchase = null;
			StartCoroutine(PurchaseCoroutine(package));
		}
	}

	private void Update()
	{
		// Buttons work only when no purchase is running or done and neither the message nor the
		// celebration panel is open.
		bool enable = !Purchasing && !Purchased
			&& (PurchaseMessage == null || !PurchaseMessage.gameObject.activeSelf)
			&& (PurchaseCelebration == null || !PurchaseCelebration.gameObject.activeSelf);

		// Only changes are applied, so the buttons are not touched every frame.
		if (ButtonsEnabled != enable)
		{
			ButtonsEnabled = enable;
			SetButtonsEnabled(enable);
		}
	}

	public void Initialize(string source, string sourceSuffix)
	{
		// For example source lobby with suffix sale gives lobby_sale; an empty suffix leaves the
		// source alone.
		Source = string.IsNullOrEmpty(sourceSuffix) ? source : source + "_" + sourceSuffix;
		IsExternal = false;
	}

	public void InitializeForExternalPurchase(string source)
	{
		Source = source;
		IsExternal = true;
	}

	/// <summary>
	/// Buys the given package at once. vipApplied: the player's VIP bonus applies to it (a VIPPackage is bought as
	/// shown); otherwise its credits stay as shown and it earns VIP points only
	/// </summary>
	public void ExternalPurchase(CreditPackage package, bool vipApplied)
	{
		if (package == null)
		{
			return;
		}

		IsExternal = true;
		VIPPackage vipPackage = package as VIPPackage;
		// A plain package is made a VIP one: with vipApplied the config builds the tier's version,
		// otherwise it is wrapped with the points its price earns and BaseCredits equal to its own
		// quantity.
		if (vipPackage == null)
		{
			VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
			if (vipConfig != null)
			{
				int tier = UserManager.Instance.User.CalculateVIPTier(vipConfig.Tiers);
				vipPackage = vipApplied
					? vipConfig.GetPackage(tier, package)
					: new VIPPackage(package, vipConfig.GetPointsEarned(package.Price), 0f) { BaseCredits = package.Quantity };
			}
		}

		CreditPackage toBuy = vipPackage ?? package;
		SelectedID = toBuy.Name;
		OfferedPackage = toBuy;
		// Coroutines cannot start on an inactive object, so the purchase waits in PendingPurchase
		// for Start.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine(PurchaseCoroutine(toBuy));
		}
		else
		{
			PendingPurchase = toBuy;
		}
	}

	private void BuildPackages()
	{
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		int tier = vipConfig != null ? UserManager.Instance.User.CalculateVIPTier(vipConfig.Tiers) : 0;

		List<CreditPackage> creditPackages = PlatformConstants.PurchaseManager.GetPackagesForPage<CreditPackage>(PageName)
			.Where(p => p != null).ToList();
		// Cheapest first, so the buttons run down the page from the lowest price.
		creditPackages.Sort((p1, p2) => p1.Price.CompareTo(p2.Price));

		Packages = vipConfig != null
			? vipConfig.GetPackages(tier, creditPackages).Cast<CreditPackage>().ToList()
			: creditPackages;

		// The package an offer chose stays in the list, selected, though the page does not show it
		if (OfferedPackage != null && !Packages.Exists(p => p.Name == OfferedPackage.Name))
		{
			// Goes after the last package not dearer than it, e.g. prices 5, 10, 20 and an offer
			// at 10 put it at index 2; if all cost more, FindLastIndex gives -1 and it goes first.
			Packages.Insert(Packages.FindLastIndex(p => p.Price <= OfferedPackage.Price) + 1, OfferedPackage);
		}

		// If the selected name is no longer listed, the first package is selected instead.
		if (Packages.Count > 0 && !Packages.Exists(p => p.Name == SelectedID))
		{
			SelectedID = Packages[0].Name;
		}

		for (int i = 0; i < Packages.Count; i++)
		{
			PurchaseButton button;
			// Buttons are reused by position and made only when the list grows; without a prefab
			// the loop stops and later packages get no button.
			if (i < Buttons.Count)
			{
				button = Buttons[i];
			}
			else
			{
				button = CreateButton(i);
				if (button == null)
				{
					break;
				}
			}

			CreditPackage package = Packages[i];
			// The base credits come from a new CreditPackage built from this one's fields; the
			// percent is how much more the shown package gives, e.g. 1000 base and 1250 final show
			// 25, and a zero base gives 0.
			float baseCredits = new CreditPackage(package.Name, package.PlatformId, package.Price, package.BaseScaleFactor, false).Quantity;
			float finalCredits = package.Quantity;
			float percent = baseCredits > 0 ? Mathf.Round((finalCredits / baseCredits - 1f) * 100f) : 0f;

			button.gameObject.SetActive(true);
			button.Setup(package.Name, baseCredits, percent, finalCredits, package.Price, package.Name == SelectedID);
			button.Percentage.gameObject.SetActive(percent > 0);
		}

		// Spare buttons from a longer earlier list are hidden, not destroyed.
		for (int i = Packages.Count; i < Buttons.Count; i++)
		{
			Buttons[i].gameObject.SetActive(false);
		}

		UpdateVIPInfo(vipConfig, tier);
		UpdateSelectedInfo();
		UpdateSaleInfo();
	}

	private PurchaseButton CreateButton(int index)
	{
		if (PackageButtonPrefab == null)
		{
			return null;
		}

		PurchaseButton button = Instantiate(PackageButtonPrefab) as PurchaseButton;
		button.name = "PurchaseButton" + (index + 1);
		button.transform.parent = PackageRoot != null ? PackageRoot : transform;
		button.transform.localScale = Vector3.one;
		// Each button sits PackageSpacing below the last, e.g. the third at y = -80 with the
		// default 40.
		button.transform.localPosition = new Vector3(0, -index * PackageSpacing, 0);
		button.OnSelected += PurchaseButton_OnSelected;
		Buttons.Add(button);
		return button;
	}

	private void UpdateVIPInfo(VIPConfig vipConfig, int tier)
	{
		if (vipConfig == null || vipConfig.Tiers == null || vipConfig.Tiers.Length == 0)
		{
			return;
		}

		// The tier is clamped into the configured range, e.g. 7 with 5 tiers shows the last.
		VIPTier vipTier = vipConfig.Tiers[Math.Max(0, Math.Min(tier, vipConfig.Tiers.Length - 1))];
		if (VIPTierText != null)
		{
			VIPTierText.text = string.Format("VIP TIER: {0}", vipTier.Name);
			VIPTierText.Commit();
		}
		if (VIPBonusText != null)
		{
			VIPBonusText.gameObject.SetActive(vipTier.CreditBonusPercent > 0);
			// A bonus of 0.1 shows as +10% VIP BONUS CREDITS; the text is set even while hidden.
			VIPBonusText.text = string.Format("+{0:n0}% VIP BONUS CREDITS", vipTier.CreditBonusPercent * 100);
			VIPBonusText.Commit();
		}
	}

	private void UpdateSelectedInfo()
	{
		if (VIPPointsText == null)
		{
			return;
		}

		VIPPackage selected = Packages.FirstOrDefault(p => p.Name == SelectedID) as VIPPackage;
		VIPPointsText.gameObject.SetActive(selected != null);
		if (selected != null)
		{
			VIPPointsText.text = string.Format("+{0:n0} VIP POINTS", selected.PointsEarned);
			VIPPointsText.Commit();
		}
	}

	private void UpdateSaleInfo()
	{
		if (SaleBanner == null)
		{
			return;
		}

		Sale sale = SaleManager.Instance.ActiveSale;
		// The banner needs both an active sale and a sale package in the list.
		bool visible = sale != null && Packages.Exists(p => p.IsSale);
		SaleBanner.SetActive(visible);

		if (SaleBonusText != null)
		{
			SaleBonusText.gameObject.SetActive(visible);
			if (visible)
			{
				SaleBonusText.text = string.Format("SALE! +{0:n0}% CREDITS", sale.PercentageDiscount * 100);
				SaleBonusText.Commit();
			}
		}
		if (SaleTimerText != null)
		{
			string timeRemaining = visible ? SaleManager.Instance.FormatRemainingTime(sale) : string.Empty;
			SaleTimerText.gameObject.SetActive(!string.IsNullOrEmpty(timeRemaining));
			SaleTimerText.text = timeRemaining;
			SaleTimerText.Commit();
		}
	}

	private IEnumerator SaleCheckCoroutine()
	{
		// Polls each second: when a sale starts or ends the list is rebuilt, otherwise only the
		// banner and timer refresh; a change seen during a purchase just refreshes the banner.
		bool wasActive = SaleManager.Instance.ActiveSale != null;
		while (true)
		{
			yield return new WaitForSeconds(1.0f);

			bool active = SaleManager.Instance.ActiveSale != null;
			if (active != wasActive && !Purchasing)
			{
				// The sale bonus comes or goes with the sale: show the packages as they now are
				BuildPackages();
			}
			else
			{
				UpdateSaleInfo();
			}
			wasActive = active;
		}
	}

	private void SetButtonsEnabled(bool enable)
	{
		if (CloseButton != null)
		{
			CloseButton.enabled = enable;
		}
		if (BuyButton != null)
		{
			BuyButton.enabled = enable;
		}
		foreach (PurchaseButton button in Buttons)
		{
			tk2dUIItem item = button.GetComponent<tk2dUIItem>();
			if (item != null)
			{
				item.enabled = enable;
			}
		}
	}

	private void PurchaseButton_OnSelected(string id)
	{
		if (Purchasing)
		{
			return;
		}

		SelectedID = id;
		foreach (PurchaseButton button in Buttons)
		{
			// Every button is re-marked so only the one with this id shows as selected.
			button.Selected = button.ID == id;
		}
		UpdateSelectedInfo();
	}

	private void BuyButton_OnClick()
	{
		if (Purchasing || Purchased)
		{
			return;
		}

		CreditPackage package = Packages.FirstOrDefault(p => p.Name == SelectedID);
		if (package == null)
		{
			return;
		}

		StartCoroutine(PurchaseCoroutine(package));
	}

	private IEnumerator PurchaseCoroutine(CreditPackage package)
	{
		// One purchase at a time and none after a success, e.g. a Buy click while an external
		// purchase runs does nothing.
		if (Purchasing || Purchased)
		{
			yield break;
		}
		Purchasing = true;

		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		// The tier before buying, compared after success to spot a tier rise.
		int tierBefore = vipConfig != null ? UserManager.Instance.User.CalculateVIPTier(vipConfig.Tiers) : 0;

		if (PurchaseMessage != null)
		{
			PurchaseMessage.ShowWaiting();
		}

		PurchaseAttempt attempt = PlatformConstants.PurchaseManager.Purchase(package, Source);

		// The store answers on its own time
		do
		{
			yield return null;
		}
		while (attempt.State == PurchaseAttempt.PurchaseState.Processing);

		// Cleared before the result is checked, so after a failure the player can choose and buy
		// again.
		Purchasing = false;

		// Any state but Complete counts as failure: it is logged with the store's error, if any,
		// and the message panel shows the error.
		if (attempt.State != PurchaseAttempt.PurchaseState.Complete)
		{
			StatsManager.Instance.LogEvent("buyPagePurchaseFailed", new Dictionary<string, object>
			{
				{"packageID", package.PlatformId},
				{"source", Source},
				{"error", attempt.ErrorMessage ?? string.Empty}
			});

			if (PurchaseMessage != null)
			{
				PurchaseMessage.ShowError(package.PlatformId);
			}
			yield break;
		}

		// From here the buttons stay disabled and Buy does nothing until the dialog closes.
		Purchased = true;

		if (PurchaseMessage != null)
		{
			PurchaseMessage.gameObject.SetActive(false);
		}
		if (PurchaseCelebration != null)
		{
			PurchaseCelebration.gameObject.SetActive(true);
			PurchaseCelebration.SetData(package);
		}

		int tierAfter = vipConfig != null ? UserManager.Instance.User.CalculateVIPTier(vipConfig.Tiers) : 0;
		// For example tier 1 before and 2 after shows the index-2 tier's name and logs vipTierUp.
		if (tierAfter > tierBefore)
		{
			VIPTier newTier = vipConfig.Tiers[tierAfter];
			if (VIPTierUpText != null)
			{
				VIPTierUpText.gameObject.SetActive(true);
				VIPTierUpText.text = string.Format("YOU ARE NOW A {0} VIP!", newTier.Name.ToUpper());
				VIPTierUpText.Commit();
			}
			StatsManager.Instance.LogEvent("vipTierUp", new Dictionary<string, object>
			{
				{"tier", newTier.Name},
				{"source", "purchase"}
			});
		}

		BuildPackages();

		// The spins run only in that variant and only if the bought package grants the sweetener
		// resource.
		if (SweetenerVariant && package.ResourceGrants != null && package.ResourceGrants.Exists(r => r.Name == SweetenerResource))
		{
			UILogic uiLogic = FindObjectOfType<UILogic>();
			if (uiLogic != null)
			{
				uiLogic.OnPurchaseSweetener();
			}
		}

		if (OnPurchaseComplete != null)
		{
			OnPurchaseComplete(this, EventArgs.Empty);
		}
	}

	private void Celebration_OnClose()
	{
		// The celebration's close ends the dialog only after a successful purchase.
		if (Purchased)
		{
			Close();
		}
	}

	private void CloseButton_OnClick()
	{
		StatsManager.Instance.LogEvent("buyPageClose", new Dictionary<string, object>
		{
			{"source", Source}
		});
		Close();
	}

	public override void Close()
	{
		// OnCloseEvent fires at most once, as its handlers are dropped after the first Close.
		if (OnCloseEvent != null)
		{
			OnCloseEvent(this, EventArgs.Empty);
			OnCloseEvent = null;
		}
		base.Close();
	}
}
