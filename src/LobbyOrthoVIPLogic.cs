/*
 * Builds and fills the VIP lounge lobby screen, a variant of the regular lobby. The lounge machine
 * names from the user's last bundle config are grouped four to a page, and each page is spawned as
 * a VIPLobbyPage. The page positions and scroll length are sized to fit those pages. Populate
 * fills the member card from the user's VIP tier: the name, the points, the tier's bonuses, the
 * next tier's threshold, the count of unlocked exclusive machines and a progress bar. Refresh
 * reruns Populate and then updates the lock state on every built page.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
public class LobbyOrthoVIPLogic : LobbyOrthoLogic
{
	public tk2dTextMesh UserName;
	public tk2dTextMesh UserPoints;
	public tk2dTextMesh VIPBonusCredits, VIPBonusDaily, VIPTierName;
	public tk2dSprite VIPJewel, VIPJewel1;
	public tk2dTextMesh VIPNextPoints;

	public tk2dClippedSprite ProgressBar;

	public tk2dUIItem LobbyButton;
	public tk2dTextMesh VIPBonusMachine;
	public tk2dTextMesh VIPLevelBenefits;

	public tk2dSlicedSprite VIPCardBackground;//VIPLevel Card Background

	/// <summary>
	/// The base Start runs first, so anything it prepares is in place before the return button is
	/// wired and the card is filled.
	/// </summary>
	public override void Start() {
		base.Start();
		
		LobbyButton.OnClick += delegate() {
			StatsManager.Instance.LogEvent("vipReturnToLobbyClick", new Dictionary<string, object>());

			//"Normal" Lobby
			UserManager.Instance.User.CurrentLobby = 1;
			// CurrentLobby is set before the scene loads, so the loader scene reads the new value
			// when it starts.
			Application.LoadLevel("LobbyLoader");
		};

		Populate();
    }

	/// <summary>
	/// Splits the lounge machine names into pages of at most four, then spawns, fills and places
	/// one page prefab per group. For example, 10 names become pages of 4, 4 and 2.
	/// </summary>
	public override void BuildPages()
	{
		List<Engine.LobbyLayoutConfig> vipLobbyLayouts = new List<Engine.LobbyLayoutConfig>();

		List<string> personalMachineNames = new List<string>();
		foreach(VIPLoungeConfig lounge in UserManager.Instance.User.LastBundleConfig.VIPLoungeConfigs)
		{
			personalMachineNames.Add(lounge.MachineName);
		}

		int i = 0;
		// The test is strictly greater than 4, so an exact multiple ends with a full page rather
		// than an empty one. Eight names give two pages of 4, and no lounges give one empty page.
		while (personalMachineNames.Count > 4)
		{
			vipLobbyLayouts.Add(new Engine.LobbyLayoutConfig() {
				PageIndex = i,
				MachineName = personalMachineNames.GetRange(0, 4).ToArray(),
			});
			
			personalMachineNames.RemoveRange(0, 4);
			i++;
		}

		vipLobbyLayouts.Add(new Engine.LobbyLayoutConfig() {
			PageIndex = i,
			MachineName = personalMachineNames.ToArray(),
		});

		AllPages = new LobbyPage[vipLobbyLayouts.Count];
		for(int j = 0; j < vipLobbyLayouts.Count; j++)
		{
			// The cast requires LobbyPagePrefab to carry a VIPLobbyPage component, since Refresh
			// later iterates AllPages as VIPLobbyPage.
			VIPLobbyPage pageInstance = (VIPLobbyPage)Instantiate(LobbyPagePrefab);
			pageInstance.transform.parent = PageContainer;

			pageInstance.Populate(vipLobbyLayouts[j]);
			
			pageInstance.transform.localPosition = new Vector3(j * PageUnitWidth + PageOffset, 0, 0);
			pageInstance.transform.localScale = new Vector3(1, 1, 1);
			pageInstance.OnCardClick += OnCardClick;
			AllPages[j] = pageInstance;
		}

		// Shortens the scroll content by the empty slots on the last page, counted in
		// quarter-pages. A last page of 2 gives paddingFix 2, and float division trims 0.5 of a
		// page width.
		float paddingFix = 4 - vipLobbyLayouts.Last().MachineName.Length;
		ScrollArea.ContentLength = (vipLobbyLayouts.Count * PageUnitWidth) - (paddingFix / 4 * PageUnitWidth) + PageOffset + 20;
		// Each scroll button step moves one page, as a fraction of the whole: 3 pages give 1/3.
		ScrollButtonInterval = 1f / (float)vipLobbyLayouts.Count;
	}

	public override bool ShowPurchaseSweetenerImage()
	{
		return false;
	}

	public void Populate() {
		Engine.User user = UserManager.Instance.User;
		VIPConfig VIPConfig = PlatformConstants.GetConfig<VIPConfig>();
		VIPTier[] tiers = VIPConfig.Tiers;
		// vipTier is used directly as an index into tiers everywhere below, so it must lie within
		// the array's bounds.
		int vipTier = user.CalculateVIPTier();

		UserName.text = string.Empty;
		// The name is shown only when logged in with a known local user. Otherwise the label stays
		// empty rather than keeping stale text.
		if (Facebook.Unity.FB.IsLoggedIn && FacebookManager.Instance.LocalUser != null) {
			UserName.text = FacebookManager.Instance.LocalUser.Name;
		}

		UserName.Commit();

		UserPoints.text = Util.CreditFormat(user.GetVIPPoints(),false,false,Util.DecimalFormat.NoDecimals);
		UserPoints.Commit();

		// Sprite names are derived from the tier name, for example "<Name>CardBg" for the
		// background and the bare name for both jewels.
		VIPCardBackground.SetSprite (tiers [vipTier].Name + "CardBg");

		VIPTierName.text = tiers[vipTier].Name.ToUpper() + " MEMBER";
		VIPTierName.Commit();

		VIPLevelBenefits.text = tiers[vipTier].Name.ToUpper() + " BENEFITS";
		VIPLevelBenefits.Commit();

		VIPBonusCredits.text = "+" + Util.CreditFormat(tiers[vipTier].CreditBonusPercent * 100, false, false, Util.DecimalFormat.NoDecimals) + "% Credit Purchases";
		VIPBonusCredits.Commit();
		
		VIPBonusDaily.text = "+" + Util.CreditFormat(tiers[vipTier].DailyBonusPercent * 100, false, false, Util.DecimalFormat.NoDecimals) + "% Daily Bonus";
		VIPBonusDaily.Commit();

		// The top tier has no next level, so its threshold text is cleared.
		if (vipTier >= tiers.Length - 1)
		{
			VIPNextPoints.text = string.Empty;
		} else {
			VIPNextPoints.text = string.Format("{0} LEVEL AT {1} VIP POINTS",
				tiers[vipTier + 1].Name,
				Util.CreditFormat(tiers[vipTier + 1].PointRequirement, false, false, Util.DecimalFormat.NoDecimals)
				);
		}

		VIPNextPoints.Commit();
		
		VIPJewel.SetSprite(tiers[vipTier].Name);
		VIPJewel1.SetSprite(tiers[vipTier].Name);

		int bonusMachineCount = 0;
		foreach(VIPLoungeConfig lounge in UserManager.Instance.User.LastBundleConfig.VIPLoungeConfigs)
		{
			// Placeholder lounges whose name contains "ComingSoon" are never counted. Every other
			// lounge counts once the user's tier reaches its UnlockTier.
			if(lounge.MachineName.Contains("ComingSoon")){
				continue;
			}
			if(vipTier >= lounge.UnlockTier){
				bonusMachineCount ++;
			}
		}
		
		VIPBonusMachine.text = "+"+bonusMachineCount+" Exclusive Machines";
		VIPBonusMachine.Commit();

		if (ProgressBar != null)
		{
			// The bar fills with the fraction of the way from the current tier's requirement to
			// the next one. With requirements of 1000 and 5000 and 3000 points, the range is 4000
			// and split is 0.5. The top tier keeps a full bar of 1.
			float split = 1;
			if (vipTier < tiers.Length - 1)
			{
				int range = tiers[vipTier + 1].PointRequirement - tiers[vipTier].PointRequirement;
				// A zero gap between tiers would divide by zero, so the bar stays full instead.
				if (range != 0)
				{
					split = ((int)user.GetVIPPoints() - tiers[vipTier].PointRequirement) / (float)range;
				}
			}
			
			Rect clip = ProgressBar.ClipRect;
			clip.width =  split;
			ProgressBar.ClipRect = clip;
		}
	}

	/// <summary>
	/// Relabels the member card and then re-evaluates the card locks on the pages created by
	/// BuildPages, such as after the VIP tier changes.
	/// </summary>
	public void Refresh()
	{
		Populate();

		foreach(VIPLobbyPage page in AllPages)
		{
			page.RefreshCardLocks();
		}
	}
}
