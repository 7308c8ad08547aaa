using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/**
 * Entered when double or nothing hands back to the machine: the game changed the spin's win (its net is
 * the last winning of the spin), so the big-win celebration plays if the win now reaches a bigger
 * threshold than before. Then the machine goes idle.
 */
public class CheckForBigWinAnimationState : SlotsGameState
{
	public CheckForBigWinAnimationState()
	{
	}

	public override void EnterState()
	{
		base.EnterState();

		if (LastSpin != null)
		{
			double win = LastSpin.GetCreditsAwarded();
			double bet = LastSpin.BetAmount;
			double before = win;

			Winning last = LastSpin.Result.Winnings.Count > 0 ? LastSpin.Result.Winnings[LastSpin.Result.Winnings.Count - 1] : null;
			if (last is BonusWinning && last.Award != null)
			{
				before = win - last.Award.Count;
			}

			BigWinType now = AwardWinningsGameState.GetBigWinType(SlotMachine.Config, win, bet);
			BigWinType earlier = AwardWinningsGameState.GetBigWinType(SlotMachine.Config, before, bet);

			if (now > earlier)
			{
				AllWinningLinesAnimations animation = new AllWinningLinesAnimations(new List<WinningLine>(), new List<WinningScatter>(), win, false, now, AwardWinningsGameState.GetWinSound(SlotMachine.Config, win, bet), false);
				View.DisplayAnimation(animation);
				GameLogic.LockSpinButton(animation.UILockTime);
			}
		}

		StateMachine.TransitionTo(new IdleGameState());
	}
}
