using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decides what happens at each ad placement of the game: sale placements open the running sale's
/// dialog, the others show a preloaded interstitial when there is one.
/// </summary>
public class AdMediationStateMachine
{
	private const string SalePlacementPrefix = "sale_";
	private const string PostBonusPlacement = "after_bonus_win_resolution";

	/// <summary>
	/// Handles one placement: "session_start", "return_to_lobby", "sale_out_of_credits",
	/// "during_bonus_end_transition", "after_bonus_win_resolution", "sale_after_megabet_loss_small", "sale_after_megabet_loss_big"
	/// </summary>
	public void TriggerPlacement(string placement)
	{
		if (string.IsNullOrEmpty(placement))
		{
			return;
		}

		if (placement.StartsWith(SalePlacementPrefix))
		{
			TriggerSale(placement);
			return;
		}

		if (placement == PostBonusPlacement)
		{
			// Only after a bonus that asked for an ad at its end
			if (!AdManager.Instance.WaitingForPostBonusAd)
			{
				return;
			}

			AdManager.Instance.WaitingForPostBonusAd = false;
		}

		TriggerInterstitial(placement);
	}

	private void TriggerSale(string placement)
	{
		Sale sale = SaleManager.Instance.ActiveSale;
		if (sale == null)
		{
			Debug.Log("AdMediationStateMachine: no sale running for placement " + placement);
			return;
		}

		var user = UserManager.Instance.User;
		string shownKey = sale.Key + "_" + placement;
		DateTime lastShown;

		if (user.SaleTimestamps.TryGetValue(shownKey, out lastShown) && DateTime.UtcNow - lastShown < sale.LobbyDialogCooldown)
		{
			Debug.Log("AdMediationStateMachine: sale " + sale.Key + " shown recently for placement " + placement);
			return;
		}

		UILogic ui = UnityEngine.Object.FindObjectOfType<UILogic>();
		if (ui == null)
		{
			return;
		}

		if (ui.ShowSaleDialog() != null || sale.SkipToBuyPage)
		{
			user.SaleTimestamps[shownKey] = DateTime.UtcNow;
			AdManager.Instance.LastSalePlacement = placement;

			StatsManager.Instance.LogEvent("salePlacementShown", new Dictionary<string, object>
			{
				{ "placement", placement },
				{ "sale", sale.Key }
			});
		}
	}

	private void TriggerInterstitial(string placement)
	{
		if (UserManager.Instance.GetExperiment("AdsDisabled") != 0)
		{
			return;
		}

		AdPreloadStateMachine preload = AdManager.AdPreloadStateMachine;
		if (preload == null || !preload.HasInterstitial)
		{
			Debug.Log("AdMediationStateMachine: no interstitial available for placement " + placement);

			if (preload != null)
			{
				preload.Preload();
			}

			return;
		}

		Debug.Log("AdMediationStateMachine: showing interstitial for placement " + placement);
		AdManager.Instance.LogEvent("interstitialShown", placement);
		preload.OnInterstitialShown();
	}
}
