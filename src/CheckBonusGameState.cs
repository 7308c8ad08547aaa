/*
 * Decides after a spin whether a bonus round or free spins were hit, plays the matching trigger
 * animation and sound, and on a timer callback raises the bonus round or free-spin UI. The Bonus
 * resource is checked before FreeSpin, and free spins are ignored under an auto-spin state
 * machine. When both trade entries are present among the winnings, the trade's reward type picks
 * the path; otherwise the user's resource counts do. The paths end in AwardWinningsGameState,
 * either directly or through WaitGameState, which holds until the view reports its wait complete.
 */
using System;
using System.Linq;
using Engine;
using Engine.Buffs;
using UnityEngine;

/**
 * Checks if any bonuses were hit this spin.
 * 
 * Passes control to AwardWinningsGameState.
 */
public class CheckBonusGameState : SlotsGameState
{
	public CheckBonusGameState()
	{
	}

	public override void EnterState()
	{
		base.EnterState();

		if (User.GetResource("Bonus").Count > 0)
		{
			// A TradeResult paying Bonus means the bonus came from a trade, so the bonus fragment
			// payout's symbol is shown instead of the plain Bonus payout's symbol.
			var tr = LastSpin.Result.Winnings.Find(x => x is TradeResult) as TradeResult;
			Payout p;

			if (tr != null && tr.Payout.RewardType == "Bonus")
			{
				p = SlotMachine.Config.Payouts.Find(x => x.RewardType.Contains("BonusFragment"));
				
				if (GameLogic.InMachineProgressionEnabled)
					View.DisplayAnimation(new BonusFragmentTradeAnimation(GameLogic.ProgressMeter.CompletionAnimationTime));
			}
			else
			{
				p = SlotMachine.Config.Payouts.Find(x => x.RewardType == "Bonus");
			}
			
			if (p != null)
				View.DisplayAnimation(new BonusSymbolTriggeredAnimation(p.Symbol));
			
			// The fixed 3-second timer, not the animation's end, drives the callback that raises
			// the bonus round.
			View.AddTimerEntry(3f, View_OnAnimationComplete);
			View.PlayBonusSound();
		}
		else if (!(StateMachine is AutoSpinSlotsStateMachine) && User.GetResource("FreeSpin").Count > 0)
		{
			var tr = LastSpin.Result.Winnings.Find(x => x is TradeResult) as TradeResult;
			
			if (tr != null && tr.Payout.RewardType == "FreeSpin")
			{
				// Free spins that came from a trade skip the trigger animation and sound and go
				// straight to the callback.
				View_OnAnimationComplete();
			}
			else
			{
				View.DisplayAnimation(new BonusSymbolTriggeredAnimation(SlotMachine.Config.Payouts.Find(p => p.RewardType == "FreeSpin").Symbol));
				View.AddTimerEntry(SlotMachine.Config.FreespinTransition == "Quick" ? 1f : 3f, View_OnAnimationComplete);
				View.PlayFreespinSound();
			}
		}
		else
		{
			StateMachine.TransitionTo(new AwardWinningsGameState());
		}
	}

	void View_OnAnimationComplete()
	{
		// The timer can fire after this state has been left; in that case nothing is done.
		if (!Active)
			return;
		
		Debug.Log("BONUS ANIMATION COMPLETE");
		var ts = LastSpin.Result.Winnings.Find(x => x is TradeSource) as TradeSource;
		var tr = LastSpin.Result.Winnings.Find(x => x is TradeResult) as TradeResult;

		if (ts != null && tr != null)
		{
			if (tr.Payout.RewardType == "FreeSpin")
			{
				((SlotsStateMachine)StateMachine).View.RaiseFreeSpin(ts.Payout.RewardType);

				StateMachine.TransitionTo(new WaitGameState(new AwardWinningsGameState()));
			}
			else if (tr.Payout.RewardType == "Bonus")
			{
				((SlotsStateMachine)StateMachine).View.RaiseBonusRound();
				StateMachine.TransitionTo(new WaitGameState(new AwardWinningsGameState()));
			}
		}
		else
		{
			if (User.GetResource("Bonus").Count > 0)
			{
				((SlotsStateMachine)StateMachine).View.RaiseBonusRound();
				StateMachine.TransitionTo(new WaitGameState(new AwardWinningsGameState()));
			}
			else if (!(StateMachine is AutoSpinSlotsStateMachine) && User.GetResource("FreeSpin").Count > 0)
			{
				GameLogic.UI.UpdateLargeNotif((int)User.GetResource("FreeSpin").Count + " Free Power Spins!");
				((SlotsStateMachine)StateMachine).View.RaiseFreeSpin(null);
				StateMachine.TransitionTo(new WaitGameState(new AwardWinningsGameState()));
			}
		}
	}
}
