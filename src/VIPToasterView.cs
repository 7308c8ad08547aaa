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
		VIPConfig config2 = PlatformConstants.GetConfig<VIPConfig>();
		int vIPTier = VIPUserEx.CalculateVIPTier(UserManager.Instance.User, config2.Tiers);
		if (vIPTier < VIPCardTierPrefab.Length) {
			GameObject card = Instantiate(VIPCardTierPrefab[vIPTier]) as GameObject;
			card.transform.parent = VIPBadge.transform;
			card.transform.localPosition = Vector3.zero;
			card.transform.localScale = new Vector3(18f, 18f, 18f);
		}
		double vIPPoints = VIPUserEx.GetVIPPoints(UserManager.Instance.User);
		UpdateBar(config2.Tiers, vIPPoints);
	}

	public void UpdateBar(VIPTier[] tiers, double vipPoints) {
		float delay = 1f;
		int num = tiers.Length - 1;
		for (int i = 1; i < tiers.Length; i++) {
			if (!(vipPoints < (double)tiers[i].PointRequirement)) {
				continue;
			}
			num = i - 1;
			break;
		}
		int num2 = num + 1;
		if (num2 >= tiers.Length) {
			num2 = tiers.Length - 1;
		}
		VIPTier vIPTier = tiers[num];
		VIPTier vIPTier2 = tiers[num2];
		TitleText.text = string.Format("VIP TIER: {0}", vIPTier.Name);
		DescriptionText.text = string.Format("NEXT TIER: {0:n0}", vIPTier2.PointRequirement);
		VIPPointsConfig vIPPointsConfig = Engine.GameConfig.Instance.VIPPoints.FirstOrDefault((VIPPointsConfig p) => p.Level == UserManager.Instance.User.Level.LevelNum);
		CurrentVIPPoints = Math.Max(vIPTier.PointRequirement, (int)vipPoints - (int)vIPPointsConfig.Points);
		PointRequirement = vIPTier2.PointRequirement;
		Range = vIPTier2.PointRequirement - vIPTier.PointRequirement;
		float barPercent = 1f;
		if (Range != 0) {
			barPercent = (float)(PointRequirement - (int)CurrentVIPPoints) / (float)Range;
		}
		UpdateBarByPercent(barPercent);
		BarAlpha = 0f;
		GlowBarSprite.gameObject.SetActive(true);
		BrightBarSprite.gameObject.SetActive(true);
		BarValueText.text = string.Format("{0:n0}", CurrentVIPPoints);
		HOTween.To(this, 0.2f, new TweenParms().Delay(delay + 0.4f).Prop("BarAlpha", (object)(float)1, false));
		HOTween.To(this, 1.0f, new TweenParms().Delay(delay + 0.4f).Prop("CurrentVIPPoints", new PlugDouble(vipPoints)).OnComplete(delegate {
			existingExpGrow = HOTween.To(this, 0.7f, new TweenParms().Prop("BarAlpha", (object)(float)0, false).OnComplete(delegate {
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
