/*
 * Stops the reels after a spin, using one timer per reel. EnterState builds stop times reel by
 * reel: reels in InstantStops stop at 0, while the rest stop after a growing delay that takes
 * extra steps for anticipation reels and respin landings, and reels under a super-symbol visual
 * buff share one step. Highlights and the anticipation speed change go in EffectTimers, and reel
 * stops and the early music stop go in StopTimers. Pressing spin zeroes every stop timer and
 * cancels effects, touching a reel zeroes its timer, and after OnSpinComplete has counted every
 * reel the state moves on to MysteryRevealState or PreBonusCheckAnimationState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

public class StopSpinningGameState : SlotsGameState
{
    bool UserStopped;
    List<int> InstantStops;
    List<TimerEntry> StopTimers;
    List<TimerEntry> EffectTimers;
    /// <summary>
    /// Counts OnSpinComplete events and is compared with ReelCount.
    /// </summary>
    int ReelsStopped;

    public StopSpinningGameState(List<int> instantStops = null, bool userStopped = false)
    {
        ReelsStopped = 0;
        // A null list means no reel stops instantly.
        InstantStops = instantStops ?? new List<int>();
        UserStopped = userStopped;
	}

	public override void EnterState()
	{
        View.OnSpinComplete += UIBridge_OnSpinComplete;
        View.OnReelTouched += UIBridge_OnReelTouched;
        View.OnSpin += View_OnSpin;

        SlotMachine.Config.ResetSymbolHitCounts();
        
        StopTimers = new List<TimerEntry>();
        EffectTimers = new List<TimerEntry>();
        var stopTime = 0.0f;
        var animationStarted = false;

        SuperSymbolVisualBuff buff = null;
        // A buff covers reel i when X <= i < X + Size, e.g. X 1 and Size 3 cover reels 1 to 3; the
        // ?? keeps the last covering buff found.
        foreach (int i in InstantStops)
        {
            buff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(b => b is SuperSymbolVisualBuff && ((SuperSymbolVisualBuff)b).X <= i && ((SuperSymbolVisualBuff)b).X + ((SuperSymbolVisualBuff)b).Size > i) as SuperSymbolVisualBuff ?? buff;
        }

        if (buff != null)
        {
            // Every reel under that buff becomes an instant stop, so the super symbol stops as
            // one.
            for (var i = buff.X; i < buff.X + buff.Size; i++)
            {
                if (!InstantStops.Contains(i))
                {
                    InstantStops.Add(i);
                }
            }
        }

        var syncData = new SyncReelStopData();
        var firstSync = true;
        for (var reel = 0;reel < SlotMachine.Config.ReelCount;reel++)
        {
            // The timer lambdas capture this per-iteration copy, not the for variable reel, which
            // would hold ReelCount by the time they run.
            var curIndex = reel;
            var curBuff = UserManager.Instance.User.BuffManager.ActiveBuffs.Find(b => b is SuperSymbolVisualBuff && ((SuperSymbolVisualBuff)b).X <= reel && ((SuperSymbolVisualBuff)b).X + ((SuperSymbolVisualBuff)b).Size > reel) as SuperSymbolVisualBuff;
            var isSync = curBuff != null;

            var lastAnticipate = false;
            if (!InstantStops.Contains(curIndex))
            {
                var isAnticipation = LastSpin.Result.AnticipationResults.Reels.Contains(reel);
                var superAnticipation = LastSpin.Result.AnticipationResults.SuperSymbols.Find(ss => ss.ReelIndex == reel);

                // need to remove this for regular spin reel behavior during mystery reveal
                if (LastSpin.Result.MysteryReveal != null)
                {
                    isAnticipation = false;
                    superAnticipation = null;
                }

                if (isAnticipation || superAnticipation != null)
                {
                    if (superAnticipation != null)
                    {
                        EffectTimers.Add(View.AddTimerEntry(stopTime, () => View.ShowSuperSymbolHighlight(curIndex, superAnticipation.Size)));
                        // The stop timer of a reel marked lastAnticipate calls StopSounds; here
                        // that happens when the reel at reel + Size - 1 is not an anticipation
                        // reel.
                        if (!LastSpin.Result.AnticipationResults.Reels.Contains(reel + superAnticipation.Size - 1))
                        {
                            lastAnticipate = true;
                        }
                    }
                    else if (isAnticipation)
                    {
                        EffectTimers.Add(View.AddTimerEntry(stopTime, () => View.ShowReelHighlight(curIndex)));
                        if (!LastSpin.Result.AnticipationResults.Reels.Contains(reel + 1))
                        {
                            lastAnticipate = true;
                        }
                    }

                    // The buildup sound and the speed change are scheduled once, 0.5 after the
                    // first anticipation reel's time.
                    if (!animationStarted)
                    {
                        EffectTimers.Add(View.AddTimerEntry(stopTime + 0.5f, () =>
                        {
                            SlotsAudioManager.Instance.PlaySound("AnticipationBuildup", View.MachineName);
                            View.ChangeReelSpeeds(SlotMachine.Config.AnticipationSpinningSpeed);
                        }));
                        animationStarted = true;
                    }

                    // firstSync turns false after the first synced reel, so later buffed reels add
                    // no delay. Example: five reels, a buff on reels 1 to 3 and a 0.2 step give
                    // stops at 0, 0.2, 0.2, 0.2 and 0.4.
                    if (!isSync || firstSync)
                    {
                        stopTime += SlotMachine.Config.AnticipationSpinTimeBetweenEachStop * GameLogic.SpinSpeedModifier;
                    }
                }

                if (reel != 0)
                {
                    if (!isSync || firstSync)
                    {
                        stopTime += SlotMachine.Config.SpinTimeBetweenEachStop * GameLogic.SpinSpeedModifier;
                    }
                }

                if (isSync)
                {
                    firstSync = false;
                }
            }

            var antSymbols = new List<int>();
            var symbols = LastSpin.Result.AnticipationResults.Symbols.FindAll(v => v.x == reel);
            foreach (var symbol in symbols)
            {
                if (!antSymbols.Contains(Convert.ToInt32(symbol.y)))
                {
                    antSymbols.Add(Convert.ToInt32(symbol.y));
                }
            }
            // Every synced reel gets the same SyncReelStopData instance.
            SyncReelStopData currentSync = null;
            if (isSync)
            {
                currentSync = syncData;
            }
            // Only the curve of the first respin landing on this reel is used.
            var respins = LastSpin.Result.RespinSymbolLanding.Where(a => a.reel == curIndex).ToList();
            StopTimers.Add(View.AddTimerEntry(InstantStops.Contains(curIndex) ? 0.0f : stopTime, () =>
                {
					if (lastAnticipate)
					{
						View.StopSounds();
					}
					var isRespinFx = false;
					var respinCurve = 0;
					if (respins.Count > 0)
					{
						isRespinFx = true;
						respinCurve = respins[0].curve;
					}
                    View.StopSpinning(curIndex, false, antSymbols, currentSync, UserStopped, LastSpin.Result.AnticipationResults, isRespinFx, respinCurve);
                    View.HideAllHighlights();
                }));

            // A respin landing delays the stops of all later reels.
            if (respins.Count > 0)
	        {
	            stopTime += View.RespinStopDuration;
	        }

            // End loop sound early.
            if (SlotMachine.Config.StopMusicBeforeFinalReel && reel == SlotMachine.Config.ReelCount - 2)
            {
                // Example: a 0.2 step, modifier 1 and stopTime 0.6 schedule the message at 0.79.
                StopTimers.Add(
                    View.AddTimerEntry(
                        stopTime + SlotMachine.Config.SpinTimeBetweenEachStop * GameLogic.SpinSpeedModifier * 0.95f,
                        () =>
                        {
                            GameLogic.Background.SendMessage(
                                "SpinEndInstant",
                                SendMessageOptions.DontRequireReceiver);
                        }));
            }
            
        }		

	    base.EnterState();
	}

    /// <summary>
    /// Zeroing each stop timer stops all remaining reels at once, and pending highlights or speed
    /// changes are marked invalid.
    /// </summary>
    private void View_OnSpin(object sender, EventArgs e)
    {
        for (var i = 0; i < StopTimers.Count; i++)
        {
            StopTimers[i].Time = 0.0f;
        }

        foreach (var t in EffectTimers)
        {
            t.Valid = false;
        }
    }

    public override void ExitState()
	{
        View.OnSpin -= View_OnSpin;
        View.OnSpinComplete -= UIBridge_OnSpinComplete;
        View.OnReelTouched -= UIBridge_OnReelTouched;
        base.ExitState();
    }

    void UIBridge_OnReelTouched(object sender, ReelTouchedEventArgs e)
    {
        // The final reel's stop timer is the last: the early music stop sits before it
        StopTimers[e.ReelIndex == SlotMachine.Config.ReelCount - 1 ? StopTimers.Count - 1 : e.ReelIndex].Time = 0.0f;
    }

	void UIBridge_OnSpinComplete(object sender, SpinCompleteEventArgs e)
	{
        ReelsStopped++;
        // Reports completion and leaves the state only after every reel has reported a stop.
        if (ReelsStopped == SlotMachine.Config.ReelCount)
        {
            View.SpinningComplete();

            if(LastSpin.Result.MysteryReveal != null)
                StateMachine.TransitionTo(new MysteryRevealState());
            else
                StateMachine.TransitionTo(new PreBonusCheckAnimationState());
		}
	}
}
