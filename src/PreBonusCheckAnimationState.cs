/*
 * Collects post-spin animations (resource grant symbols visible on the reels, a bonus fragment
 * step and a level-up dialog) and hands them to PlayPreBonusCheckAnimationGameState, or goes
 * straight to CheckBonusGameState when there are none. The spin button is locked for their
 * combined lock time.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * Executed before CheckBonus and AwardWinnings. Used entirely for animation. Basically does not 
 * effect the game logic in any way.
 * 
 * Current purpose: show bonus fragment animation.
 */
public class PreBonusCheckAnimationState : SlotsGameState
{
	public PreBonusCheckAnimationState()
	{
	}

	public override void EnterState()
	{
		base.EnterState();

		float lockTime = 0;
		List<SlotAnimation> anims = BuildAnimations();

		if (anims.Count > 0)
		{
			StateMachine.TransitionTo(new PlayPreBonusCheckAnimationGameState(anims));
			
			// The lock is the sum of every UILockTime, e.g. 0.5 and 1.5 give 2 seconds.
			foreach (SlotAnimation anim in anims) { lockTime += anim.UILockTime; }
			GameLogic.LockSpinButton(lockTime);
		}
		else
		{
			StateMachine.TransitionTo(new CheckBonusGameState());
		}
	}

	/**
	 * Builds out a set of animations.
	 * 
	 * Current animations:
	 *  - resource grant symbols over reels
	 */
	public List<SlotAnimation> BuildAnimations()
	{
		List<SlotAnimation> anims = new List<SlotAnimation>();

		for (int i = 0; i < View.Reels.Count; i++)
		{
			List<Engine.Resource> resourcegrants = View.Reels[i].ResourceGrantSymbols;

			if (resourcegrants == null)
				continue;
			
			for (int j = 0; j < SlotMachine.Config.VisibleSymbolsPerReel; j++)
			{
				// ResourceGrantSymbols is indexed by strip position, so visible row j maps back
				// with wrap-around: a 20-symbol strip stopped at 19 reads index 0 for row 1.
				int finalPos = (LastSpin.Result.FinalPositions[i] + j) % SlotMachine.Config.Layout[i].Count;
				Engine.Resource grantsym = resourcegrants[finalPos];

				if (grantsym == null)
					continue;

				anims.Add(new ResouceGrantAnimation { Resource = grantsym, ReelIndex = i, ReelPos = j });
			}
		}
		
		// The one-second trailing delay follows grant animations only, and is added only when at
		// least one exists.
		if (anims.Count > 0)
			anims.Add(new DelayAnimation(1f, true));

		if (GameLogic.InMachineProgressionEnabled)
		{
			if (LastSpin.AllWinnings().Exists(r => r.Name == GameLogic.ProgressMeter.NamespacedResource))
			{
				float anim = GameLogic.ProgressMeter.StepAnimationTime;
				anims.Add(new BonusFragmentGrantedAnimation(anim));
			}
		}

		if (User.CheckLevelUp())
		{
			anims.Add(new ShowLevelUpDialogAnimation { Level = User.Level });

			// A positive credit grant on level-up is also recorded as level-up inflow in the
			// heartbeat stats.
			if (User.Level.CreditGrant > 0)
				StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "levelUp", User.Level.CreditGrant);
		}
		
		return anims;
	}
}
