/*
 * Fakes a total loss, then respins every reel onto the real result. All reels first stop on a
 * random set of stops that is meant to lose. A UI effect and a respin-start effect then appear,
 * and the reels spin for two seconds. Each reel then stops on its real final position, with a
 * landing effect halfway through its stop interval. All effects are cleared one second after the
 * last reel lands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RespinAllHype : HypeEffect
{
	public override IEnumerator BeginHype(SlotMachineView view)
	{
		GameObject landReelEffect = GetVFX("reelland");
		GameObject respinStartEffect = GetVFX("respinstart");
		GameObject uiEffect = GetVFX("UI");
		List<int> lossStop = FindCompleteLossStop();
		float stopTime = SlotConfig.SpinTimeBetweenEachStop;

		for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
		{
			view.Reels[reelIndex].CompleteSpinAt(lossStop[reelIndex], false, null, null, false, null, false, null, 1f, null, null, 0);
			yield return new WaitForSeconds(stopTime);
		}

		BaseMachineSpecificUI slotMachineUI = view.UI.CurrentSlotMachineUI;
		if (slotMachineUI != null)
		{
			// This hierarchy path must exist in the machine UI; if it is not found, the UI effect
			// is skipped.
			Transform bottomUI = slotMachineUI.transform.Find("Anchor (LowerCenter)/BottomUI");
			if (bottomUI != null)
				AttachVFXToParent(uiEffect, bottomUI);
		}

		yield return new WaitForSeconds(0.4f);
		AttachMachineVFX(respinStartEffect, view);
		view.StartSpinningAllReels();
		yield return new WaitForSeconds(2f);

		for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
		{
			view.Reels[reelIndex].CompleteSpinAt(Result.FinalPositions[reelIndex], false, null, null, false, null, false, null, 1f, null, null, 0);
			yield return new WaitForSeconds(stopTime / 2f);
			AttachVFXToReel(landReelEffect, view.Reels[reelIndex]);
			yield return new WaitForSeconds(stopTime / 2f);
		}

		yield return new WaitForSeconds(1f);
		ClearVFX();
	}

	private List<int> FindCompleteLossStop()
	{
		List<int> stops = new List<int>(SlotConfig.ReelCount);
		for (int i = 0; i < SlotConfig.ReelCount; i++)
			stops.Add(0);

		// Tries up to 100 random stop sets; if none loses, the last set tried is returned and may
		// still win.
		for (int attempt = 0; attempt < 100; attempt++)
		{
			for (int reel = 0; reel < SlotConfig.ReelCount; reel++)
				stops[reel] = Rand.Next(SlotConfig.Layout[reel].Count);
			if (Machine.GetWinningsForStop(stops).Length == 0)
				return stops;
		}
		return stops;
	}
}
