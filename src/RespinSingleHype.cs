/*
 * Stops all reels with one reel on a fake stop that pays no more than the real result, locks the
 * others, then respins that one reel onto its real position. The reel to fake is the hint's
 * near-hit reel, or the last reel for an ordered line payout, or a random starting reel. If no
 * fitting fake stop is found, the coroutine ends at once without moving any reel. It waits for the
 * reel's OnSpinCompleted event before clearing effects.
 */
using System.Collections;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class RespinSingleHype : HypeEffect
{
	public override IEnumerator BeginHype(SlotMachineView view)
	{
		GameObject lockEffect = GetVFX("lock");
		GameObject unlockedEffect = GetVFX("unlocked");
		int respinReelIndex;
		int fakeReelStop;
		// -1 means no preferred reel, so FindWorseReelStop starts from a random reel.
		int hintReelIndex = -1;
		if (Result.HypeHint != null && Result.HypeHint.NearHit != null)
			hintReelIndex = Result.HypeHint.NearHit.ReelIndex;
		else if (Result.HypeHint != null && Result.HypeHint.Payout is OrderedLinePayout)
			hintReelIndex = SlotConfig.ReelCount - 1;

		// Without a fitting fake stop the hype ends here and leaves the reels untouched.
		if (!FindWorseReelStop(out respinReelIndex, out fakeReelStop, hintReelIndex))
			yield break;

		float stopTime = SlotConfig.SpinTimeBetweenEachStop;
		for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
		{
			int stopIndex = reelIndex == respinReelIndex ? fakeReelStop : Result.FinalPositions[reelIndex];
			view.Reels[reelIndex].CompleteSpinAt(stopIndex, false, null, null, false, null, false, null, 1f, null, null, 0);
			yield return new WaitForSeconds(stopTime);
		}

		yield return new WaitForSeconds(0.3f);

		for (int reelIndex = 0; reelIndex < SlotConfig.ReelCount; reelIndex++)
		{
			if (lockEffect != null && reelIndex != respinReelIndex)
				AttachVFXToReel(lockEffect, view.Reels[reelIndex]);
			else if (unlockedEffect != null && reelIndex == respinReelIndex)
				AttachVFXToReel(unlockedEffect, view.Reels[reelIndex]);
		}

		view.Reels[respinReelIndex].StartSpin(1f, true);
		view.Reels[respinReelIndex].ChangeReelSpeeds(40f);
		yield return new WaitForSeconds(2f);

		view.Reels[respinReelIndex].CompleteSpinAt(Result.FinalPositions[respinReelIndex], false, null, null, false, null, false, null, 1f, null, null, 0);
		// Polls each frame until the respun reel reports completion, then unsubscribes so the
		// handler does not outlive this coroutine.
		bool waiting = true;
		System.EventHandler onSpinCompleted = (sender, args) => { waiting = false; };
		view.Reels[respinReelIndex].OnSpinCompleted += onSpinCompleted;
		while (waiting)
			yield return null;
		view.Reels[respinReelIndex].OnSpinCompleted -= onSpinCompleted;

		ClearVFX();
	}

	/// <summary>
	/// Scans reels from startReel with wraparound; with 5 reels and a start of 3 it checks 3, 4, 0,
	/// 1, 2. On each reel it tries every stop except the real one, beginning at a random blank stop
	/// if any exist. It accepts the first stop whose best credit payout is no higher than the real
	/// one. On a losing spin it also rejects any stop that produces winnings.
	/// </summary>
	private bool FindWorseReelStop(out int reelIndex, out int stopIndex, int hintReelIndex = -1)
	{
		// The out values stay -1 when the method returns false.
		reelIndex = -1;
		stopIndex = -1;
		double currentPayout = GetHighestPayoutAmount(Machine.GetWinningsForStop(Result.FinalPositions));
		int reelCount = SlotConfig.Layout.Count;
		int startReel = Rand.Next(reelCount);
		if (hintReelIndex >= 0)
			startReel = hintReelIndex;

		for (int offset = 0; offset < reelCount; offset++)
		{
			int reel = (startReel + offset) % reelCount;
			WeightedReelLayout layout = SlotConfig.Layout[reel];
			// Copies the real positions so only the tested reel changes for each candidate.
			List<int> stops = new List<int>(Result.FinalPositions);
			List<int> blankStops = new List<int>();
			for (int i = 0; i < layout.Count; i++)
			{
				if (layout[i].Symbol.Name == "Blank")
					blankStops.Add(i);
			}

			int startStop = Rand.Next(layout.Count);
			if (blankStops.Count > 0)
				startStop = blankStops[Rand.Next(blankStops.Count)];

			for (int step = 0; step < layout.Count; step++)
			{
				int stop = (startStop + step) % layout.Count;
				if (stop == Result.FinalPositions[reel])
					continue;
				stops[reel] = stop;
				Winning[] winnings = Machine.GetWinningsForStop(stops);
				if (!IsHit && winnings.Length > 0)
					continue;
				if (GetHighestPayoutAmount(winnings) <= currentPayout)
				{
					reelIndex = reel;
					stopIndex = stop;
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Scores a set of winnings by its single largest credit payout at scale 1 for the current
	/// user; non-credit payouts are ignored, and an empty set scores 0.
	/// </summary>
	private double GetHighestPayoutAmount(Winning[] winnings)
	{
		if (winnings.Length == 0)
			return 0d;
		double highest = 0d;
		User user = UserManager.Instance.User;
		foreach (Winning winning in winnings)
		{
			if (!winning.Payout.IsCredits)
				continue;
			double amount = winning.Payout.GetScaledPayout(1d, user, winning.Multiplier).Count;
			if (amount > highest)
				highest = amount;
		}
		return highest;
	}
}
