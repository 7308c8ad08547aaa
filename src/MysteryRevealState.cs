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
			var pos = (finalPositions[i] + middlePos) % cfg.Layout[i].Count;
			var sym = cfg.Layout[i][pos].Symbol;

			if (sym == results[i])
				continue;
			
			GameObject reelObj;
			
			if (SlotLoader.LatestLoader != null)
				reelObj = SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(cfg.Name + "_MysteryReel");
			else
				reelObj = Resources.Load<GameObject>(cfg.Name + "_MysteryReel");
			
			if (reelObj == null)
				continue;
			
			var obj = (GameObject)GameObject.Instantiate(reelObj);
			obj.transform.parent = View.Reels[i].transform;
			obj.transform.localPosition = Vector3.zero;
			
			if (obj.transform.parent == null || !obj.activeInHierarchy)
				continue;

			var audio = obj.GetComponent<PlayAudioOnEvent>();
			
			if (audio != null)
				audio.OnEvent("Spinning");
			
			var reel = obj.GetComponentInChildren<ReelView>();

			if (reel == null)
				continue;

			var cfg2 = cfg.MysterySymbolConfigs[0];
			var wsyms = new List<WeightedSymbol>();

			foreach (var sub in cfg2.Substitutes)
			{
				var sym2 = cfg.Symbols.FirstOrDefault(s => s.Name == sub);

				if (sym2 == null)
					continue;
				
				wsyms.Add(new WeightedSymbol { Symbol = sym2 });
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
			
			bool done = true;
			
			reel.StartSpin(cfg.SpinningSpeed, true);
			reel.OnSpinCompleted += (o, s) => done = false;

			yield return new WaitForSeconds(1.5f);

			reel.ChangeReelSpeeds(reel.SpinSpeed * 0.5f);

			var stopPos = cfg2.Substitutes.IndexOf(results[i].Name) - 1;

			if (stopPos < 0)
				stopPos += cfg2.Substitutes.Count;

			reel.CompleteSpinAt(stopPos, false, null, null, false, null, false, null, 1f, null, null, 0);

			while (done)
				yield return null;

			if (audio != null)
				audio.OnEvent("End");

			yield return new WaitForSeconds(0.1f);

			GameObject.Destroy(obj);
			
			realreel.ReplaceSymbols(sym, results[i]);

			GameObject bigobj = null;
			
			if (SlotLoader.LatestLoader != null)
				bigobj = SlotLoader.LatestLoader.Bundle.LoadAsset<GameObject>(cfg.Name + "_VFX_Win");
			else
				bigobj = Resources.Load<GameObject>(cfg.Name + "_VFX_Win");

			if (bigobj != null)
			{
				var bigobj2 = (GameObject)GameObject.Instantiate(bigobj);

				bigobj2.transform.parent = View.Reels[i].transform;
				bigobj2.transform.localPosition = Vector3.zero;
			}
		}

		yield return new WaitForSeconds(1f);
		
		StateMachine.TransitionTo(new PreBonusCheckAnimationState());
	}
}
