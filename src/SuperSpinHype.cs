/*
 * Speeds up all reels for four seconds with start effects, then stops each on its real position
 * with a landing effect. Odd-indexed reels have their spin animation cancelled and restarted at
 * speed 20. Even-indexed reels are sped up to 40, so neighbouring reels spin at different speeds.
 */
using System.Collections;
using UnityEngine;

public class SuperSpinHype : HypeEffect
{
	public override IEnumerator BeginHype(SlotMachineView view)
	{
		GameObject startEffect = GetVFX("onstart");
		GameObject reelStartEffect = GetVFX("reelonstart");
		GameObject landReelEffect = GetVFX("reelland");
		if (startEffect != null)
			AttachMachineVFX(startEffect, view);

		for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
		{
			if (reelIndex % 2 == 1)
			{
				view.Reels[reelIndex].CancelSpinAnimation();
				view.Reels[reelIndex].StartSpin(20f, false);
				view.Reels[reelIndex].ChangeReelSpeeds(20f);
			}
			else
			{
				view.Reels[reelIndex].ChangeReelSpeeds(40f);
			}
			AttachVFXToReel(reelStartEffect, view.Reels[reelIndex]);
		}

		yield return new WaitForSeconds(4f);

		for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
		{
			view.Reels[reelIndex].CompleteSpinAt(Result.FinalPositions[reelIndex], false, null, null, false, null, false, null, 1f, null, null, 0);
			AttachVFXToReel(landReelEffect, view.Reels[reelIndex]);
			yield return new WaitForSeconds(SlotConfig.SpinTimeBetweenEachStop);
		}

		// Clears the effects right after the last stop interval.
		ClearVFX();
	}
}
