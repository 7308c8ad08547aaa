/*
 * Stops every reel but one on its real position with a lock effect, then lets the remaining reel
 * crawl at reduced speed before it lands. The slow reel is the hint's near-hit reel, or the last
 * reel for an ordered line payout, or otherwise a random one. Spinning symbols are hidden during
 * the tease and shown again after the reel reports completion.
 */
using System.Collections;
using Engine;
using UnityEngine;

public class SlowTeaseHype : HypeEffect
{
	public override IEnumerator BeginHype(SlotMachineView view)
	{
		GameObject lockEffect = GetVFX("lock");
		GameObject unlockedEffect = GetVFX("unlocked");
		int randomReel = Rand.Next(SlotConfig.ReelCount);
		if (Result.HypeHint != null && Result.HypeHint.NearHit != null)
			randomReel = Result.HypeHint.NearHit.ReelIndex;
		else if (Result.HypeHint != null && Result.HypeHint.Payout is OrderedLinePayout)
			randomReel = SlotConfig.ReelCount - 1;

		for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
		{
			if (reelIndex == randomReel)
				continue;
			view.Reels[reelIndex].CompleteSpinAt(Result.FinalPositions[reelIndex], false, null, null, false, null, false, null, 1f, null, null, 0);
			AttachVFXToReel(lockEffect, view.Reels[reelIndex]);
			yield return new WaitForSeconds(SlotConfig.SpinTimeBetweenEachStop);
		}

		AttachVFXToReel(unlockedEffect, view.Reels[randomReel]);
		view.Reels[randomReel].ShowSpinningSymbols(false);
		view.Reels[randomReel].ChangeReelSpeeds(2f);
		yield return new WaitForSeconds(0.5f);

		// Rand.Next(5) gives a whole number from 0 to 4. Adding the half-second wait before it,
		// the reel lands 2.5 to 6.5 seconds after the others.
		float randomWaitTime = Rand.Next(5);
		yield return new WaitForSeconds(2f + randomWaitTime);

		view.Reels[randomReel].CompleteSpinAt(Result.FinalPositions[randomReel], false, null, null, false, null, false, null, 1f, null, null, 0);
		bool waiting = true;
		System.EventHandler onSpinCompleted = (sender, args) => { waiting = false; };
		view.Reels[randomReel].OnSpinCompleted += onSpinCompleted;
		while (waiting)
			yield return null;
		view.Reels[randomReel].OnSpinCompleted -= onSpinCompleted;

		view.Reels[randomReel].ShowSpinningSymbols(true);
		ClearVFX();
	}
}
