/*
 * Toaster popup showing the user's VIP tier badge and a progress bar toward the next tier.
 * Populate instantiates the badge prefab for the tier and calls UpdateBar. UpdateBar places the
 * bar at a starting value, then tweens CurrentVIPPoints up to the real total. Every write to that
 * property resizes the black bar and refreshes its text, while tweens on BarAlpha fade the glow
 * and bright sprites in and out again.
 */
#define ENGINE_UNITY
using System;
using System.Linq;
using Assets.SlotMachineLogic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using UnityEngine;
using Engine;
using Engine.Config;

public class VIPToasterView : ToasterView {
	public GameObject VIPBadge;
	public tk2dTextMesh BarValueText;
	public tk2dSlicedSprite GlowBarSprite;
	public tk2dSlicedSprite BrightBarSprite;
	public tk2dSlicedSprite ColorBarSprite;
	public tk2dSlicedSprite BlackBarSprite;
	public GameObject[] VIPCardTierPrefab;
	/// <summary>
	/// Point gap between the current and next tier. It is zero on the last tier, which leaves the
	/// bar at full percent.
	/// </summary>
	private int Range;
	private int PointRequirement;
	private Vector2 BarWidthDimensions;
	private Tweener existingExpGrow = null;
	private float barAlpha;
	private double currentVIPPoints;

	public override void Populate (ToasterConfig config) {
		base.Populate(config);
		BarWidthDimensions = BlackBarSprite.dimensions;
		ImageSprite.gameObject.SetActive(false);
		VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
		int tierIndex = VIPUserEx.CalculateVIPTier(UserManager.Instance.User, vipConfig.Tiers);
		// A tier index beyond the prefab array gets no badge.
		if (tierIndex < VIPCardTierPrefab.Length) {
			GameObject card = Instantiate(VIPCardTierPrefab[tierIndex]) as GameObject;
			card.transform.parent = VIPBadge.transform;
			card.transform.localPosition = Vector3.zero;
			card.transform.localScale = new Vector3(18f, 18f, 18f);
		}
		double vipPoints = VIPUserEx.GetVIPPoints(UserManager.Instance.User);
		UpdateBar(vipConfig.Tiers, vipPoints);
	}

	public void UpdateBar(VIPTier[] tiers, double vipPoints) {
		float delay = 1f;
		int currentTierIndex = tiers.Length - 1;
		// Picks the last tier whose requirement the points reach, checking from index 1. Points
		// below tiers[1] land on tier 0, and points at or above every requirement stay on the last
		// tier. With requirements 0, 1000 and 5000, 2500 points give current 1 and next 2.
		for (int i = 1; i < tiers.Length; i++) {
			if (!(vipPoints < tiers[i].PointRequirement)) {
				continue;
			}
			currentTierIndex = i - 1;
			break;
		}
		int nextTierIndex = currentTierIndex + 1;
		if (nextTierIndex >= tiers.Length) {
			nextTierIndex = tiers.Length - 1;
		}
		VIPTier currentTier = tiers[currentTierIndex];
		VIPTier nextTier = tiers[nextTierIndex];
		TitleText.text = string.Format("VIP TIER: {0}", currentTier.Name);
		DescriptionText.text = string.Format("NEXT TIER: {0:n0}", nextTier.PointRequirement);
		VIPPointsConfig levelPoints = Engine.GameConfig.Instance.VIPPoints.FirstOrDefault((VIPPointsConfig p) => p.Level == UserManager.Instance.User.Level.LevelNum);
		// The count-up starts from the total minus the points for the user's current level, but
		// never below the current tier's floor.
		CurrentVIPPoints = Math.Max(currentTier.PointRequirement, (int)vipPoints - (int)levelPoints.Points);
		PointRequirement = nextTier.PointRequirement;
		Range = nextTier.PointRequirement - currentTier.PointRequirement;
		float barPercent = 1f;
		if (Range != 0) {
			// The black bar covers the part not yet reached. With current 1000, next 5000 and 2000
			// points shown, (5000 - 2000) / 4000 gives 0.75 of the full width.
			barPercent = (float)(PointRequirement - (int)CurrentVIPPoints) / (float)Range;
		}
		UpdateBarByPercent(barPercent);
		BarAlpha = 0f;
		GlowBarSprite.gameObject.SetActive(true);
		BrightBarSprite.gameObject.SetActive(true);
		BarValueText.text = string.Format("{0:n0}", CurrentVIPPoints);
		HOTween.To(this, 0.2f, new TweenParms().Delay(delay + 0.4f).Prop("BarAlpha", 1f, false));
		HOTween.To(this, 1.0f, new TweenParms().Delay(delay + 0.4f).Prop("CurrentVIPPoints", new PlugDouble(vipPoints)).OnComplete(delegate {
			existingExpGrow = HOTween.To(this, 0.7f, new TweenParms().Prop("BarAlpha", 0f, false).OnComplete(delegate {
				BrightBarSprite.gameObject.SetActive(false);
				GlowBarSprite.gameObject.SetActive(false);
				existingExpGrow = null;
			}));
		}));
	}

	public void UpdateBarByPercent(float barPercent) {
		BlackBarSprite.dimensions = new Vector2(BarWidthDimensions.x * barPercent, BarWidthDimensions.y);
	}

	public float BarAlpha {
		get {
			return barAlpha;
		}
		set {
			barAlpha = value;
			if (GlowBarSprite != null) {
				GlowBarSprite.color = new Color(1f, 1f, 1f, value);
			}
			if (BrightBarSprite != null) {
				BrightBarSprite.color = new Color(1f, 1f, 1f, value);
			}
		}
	}

	public double CurrentVIPPoints {
		get {
			return currentVIPPoints;
		}
		set {
			currentVIPPoints = value;
			float barPercent = 1f;
			if (Range != 0) {
				barPercent = (float)(PointRequirement - (int)CurrentVIPPoints) / (float)Range;
			}
			UpdateBarByPercent(barPercent);
			if (BarValueText != null) {
				BarValueText.text = string.Format("{0:n0}", currentVIPPoints);
				BarValueText.Commit();
			}
		}
	}
}
