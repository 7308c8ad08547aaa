/*
 * Animates the reveal of mystery symbols. For each reel whose middle visible symbol differs from
 * the spin's revealed result, a temporary mystery reel prefab is spawned over the real reel, spun
 * through the substitute symbols, stopped on the result and destroyed. The real reel's symbol is
 * then replaced and a win effect is shown. The work runs in a coroutine started on UnityRunner so
 * it can wait across frames, and it handles reels one after another. Once every reel has been
 * handled it transitions to PreBonusCheckAnimationState.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class MysteryRevealState : SlotsGameState
{
	public MysteryRevealState()
	{
	}

	public override void EnterState()
	{
		// Only the lookups before the coroutine's first yield run ahead of base.EnterState; the
		// reel work starts half a second later.
		UnityRunner.Instance.StartCoroutine(BeginReveal(LastSpin.Result.MysteryReveal));

		base.EnterState();
	}

	IEnumerator BeginReveal(MysteryReveal reveal)
	{
		var cfg = SlotMachine.Config as SingleLineSlotConfig;
		var finalPositions = LastSpin.Result.FinalPositions;
		var results = reveal.ActualResults;
		
		var middlePos = cfg.VisibleSymbolsPerReel / 2;
		
		yield return new WaitForSeconds(0.5f);
		
		for (int i = 0; i < cfg.ReelCount; i++)
		{
			// Reads the middle visible row with wrap-around: with 3 visible symbols middlePos is
			// 1, so a reel stopped at 19 on a 20-symbol strip checks index 0.
			var pos = (finalPositions[i] + middlePos) % cfg.Layout[i].Count;
			var sym = cfg.Layout[i][pos].Symbol;

			if (sym == results[i])
				continue;
			
			GameObject reelObj;
			
			if (SlotLoader.LatestLoader != null)
				reelObj = SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(cfg.Name + "_MysteryReel");
			else
				reelObj = Resources.Load<GameObject>(cfg.Name + "_MysteryReel");
			
			// A missing prefab, a detached or inactive instance, or a prefab without a ReelView
			// skips both the animation and the symbol replacement for this reel.
			if (reelObj == null)
				continue;
			
			var mysteryReelObject = (GameObject)GameObject.Instantiate(reelObj);
			mysteryReelObject.transform.parent = View.Reels[i].transform;
			mysteryReelObject.transform.localPosition = Vector3.zero;
			
			if (mysteryReelObject.transform.parent == null || !mysteryReelObject.activeInHierarchy)
				continue;

			var audio = mysteryReelObject.GetComponent<PlayAudioOnEvent>();
			
			if (audio != null)
				audio.OnEvent("Spinning");
			
			var reel = mysteryReelObject.GetComponentInChildren<ReelView>();

			if (reel == null)
				continue;

			// Only the first mystery config is used, and substitutes not found among the config's
			// symbols are dropped.
			var mysteryConfig = cfg.MysterySymbolConfigs[0];
			var wsyms = new List<WeightedSymbol>();

			foreach (var sub in mysteryConfig.Substitutes)
			{
				var substituteSymbol = cfg.Symbols.FirstOrDefault(s => s.Name == sub);

				if (substituteSymbol == null)
					continue;
				
				wsyms.Add(new WeightedSymbol { Symbol = substituteSymbol });
			}

			var realreel = View.Reels[i];
			var box = reel.GetComponent<BoxCollider>();

			reel.SlotConfig = cfg;
			reel.VisibleSymbols = 3;
			reel.Size = new Vector2(box.size.x, box.size.y);
			reel.ArtSet = realreel.ArtSet;
			reel.Symbols = wsyms;
			reel.SymbolBG = cfg.SymbolBG;
			reel.ReelPosition = UnityEngine.Random.Range(0, wsyms.Count);
			reel.MachineName = cfg.Name;
			
			var tr = reel.transform.localPosition;
			reel.transform.localPosition = tr;
			
			bool spinning = true;
			
			reel.StartSpin(cfg.SpinningSpeed, true);
			// The completion handler clears the flag that the wait loop below polls.
			reel.OnSpinCompleted += (o, s) => spinning = false;

			yield return new WaitForSeconds(1.5f);

			reel.ChangeReelSpeeds(reel.SpinSpeed * 0.5f);

			// Free spins given without a trade also show a notification with the whole-number spin
			// count, e.g. "5 Free Power Spins!".
			var stopPos = mysteryConfig.Substitutes.IndexOf(results[i].Name) - 1;

			if (stopPos < 0)
				stopPos += mysteryConfig.Substitutes.Count;

			reel.CompleteSpinAt(stopPos, false, null, null, false, null, false, null, 1f, null, null, 0);

			while (spinning)
				yield return null;

			if (audio != null)
				audio.OnEvent("End");

			yield return new WaitForSeconds(0.1f);

			GameObject.Destroy(mysteryReelObject);
			
			// The swap happens only after the temporary reel is destroyed, so the result appears
			// where it stopped.
			realreel.ReplaceSymbols(sym, results[i]);

			GameObject winVfxPrefab = null;
			
			if (SlotLoader.LatestLoader != null)
				winVfxPrefab = SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(cfg.Name + "_VFX_Win");
			else
				winVfxPrefab = Resources.Load<GameObject>(cfg.Name + "_VFX_Win");

			if (winVfxPrefab != null)
			{
				var winVfx = (GameObject)GameObject.Instantiate(winVfxPrefab);

				winVfx.transform.parent = View.Reels[i].transform;
				winVfx.transform.localPosition = Vector3.zero;
			}
		}

		yield return new WaitForSeconds(1f);
		
		StateMachine.TransitionTo(new PreBonusCheckAnimationState());
	}
}
