/*
 * Fills the VIP member dialog from the user's VIP points and the configured tiers, then may grow
 * it on screen from a given point when opened. Init must run before Open so From is set; ShowIntro
 * picks the welcome title and the source sent on to the purchase dialog. Close stops the grow
 * tweens and unhooks the buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Engine;

public class VIPMemberDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh TierText;
	public tk2dTextMesh PointsText;
	public tk2dTextMesh NextTierText;
	public tk2dTextMesh BenefitsText;
	public tk2dSprite TierSprite;
	public tk2dUIItem PurchaseButton;
	public tk2dUIItem CloseButton;

	private bool ShowIntro;
	private Vector3 From;

	private void Awake()
	{
		PurchaseButton.OnClick += PurchaseButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	public void Init(bool showIntro, Vector3 from, User user)
	{
		ShowIntro = showIntro;
		From = from;

		TitleText.text = showIntro ? "WELCOME TO VIP!" : "VIP MEMBER";
		TitleText.Commit();

		VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
		VIPTier[] tiers = config != null ? config.Tiers : null;
		// With no tiers configured every text but the title is blanked and nothing is logged.
		if (tiers == null || tiers.Length == 0)
		{
			TierText.text = string.Empty;
			TierText.Commit();
			PointsText.text = string.Empty;
			PointsText.Commit();
			NextTierText.text = string.Empty;
			NextTierText.Commit();
			BenefitsText.text = string.Empty;
			BenefitsText.Commit();
			return;
		}

		// The index is used into tiers as is, so it has to fall within the array.
		int vipTier = user.CalculateVIPTier(tiers);
		VIPTier tier = tiers[vipTier];

		TierSprite.SetSprite(tier.Name);

		TierText.text = tier.Name.ToUpper() + " MEMBER";
		TierText.Commit();

		PointsText.text = Util.CreditFormat(user.GetVIPPoints(), false, false, Util.DecimalFormat.NoDecimals) + " VIP POINTS";
		PointsText.Commit();

		// At the top tier, e.g. index 3 of 4 tiers, there is no next tier to name, so the line
		// stays empty.
		if (vipTier >= tiers.Length - 1)
		{
			NextTierText.text = string.Empty;
		}
		else
		{
			NextTierText.text = string.Format("{0} LEVEL AT {1} VIP POINTS",
				tiers[vipTier + 1].Name.ToUpper(),
				Util.CreditFormat(tiers[vipTier + 1].PointRequirement, false, false, Util.DecimalFormat.NoDecimals));
		}
		NextTierText.Commit();

		// Bonus fractions print as percents, e.g. 0.25 gives +25% Credit Purchases.
		BenefitsText.text = "+" + Util.CreditFormat(tier.CreditBonusPercent * 100, false, false, Util.DecimalFormat.NoDecimals) + "% Credit Purchases\n"
			+ "+" + Util.CreditFormat(tier.DailyBonusPercent * 100, false, false, Util.DecimalFormat.NoDecimals) + "% Daily Bonus";
		BenefitsText.Commit();

		StatsManager.Instance.LogEvent("vipMemberDialogView", new Dictionary<string, object>() { { "intro", showIntro }, { "tier", tier.Name } });
	}

	public override void Open()
	{
		base.Open();

		// A zero From means no start point, so the dialog opens in place without animation.
		if (From != Vector3.zero)
		{
			Vector3 endPosition = transform.position;
			Vector3 endScale = transform.localScale;
			transform.position = From;
			// Starts at a tenth of its size at From and tweens back to its laid-out position and
			// scale over 0.4 seconds.
			transform.localScale = endScale * 0.1f;
			HOTween.To(transform, .4f, new TweenParms().Prop("position", endPosition).Ease(EaseType.EaseOutQuad));
			HOTween.To(transform, .4f, new TweenParms().Prop("localScale", endScale).Ease(EaseType.EaseOutBack));
		}
	}

	private void PurchaseButton_OnClick()
	{
		Close();

		// Closes first, then asks the UI for the purchase dialog with a source naming which
		// variant sent the player.
		UILogic uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
		if (uiLogic != null)
		{
			uiLogic.ShowPurchaseDialog(ShowIntro ? "vipMemberDialogIntro" : "vipMemberDialog");
		}
	}

	private void CloseButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		HOTween.Kill(transform);
		PurchaseButton.OnClick -= PurchaseButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;
		base.Close();
	}
}
