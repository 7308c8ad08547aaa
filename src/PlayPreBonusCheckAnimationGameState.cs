/*
 * Plays a shared list of slot animations, one per state instance. Each instance shows the head of
 * the list, and when its timer or the view's animation-complete event fires, CycleAnimation
 * rotates the list and moves to a fresh instance using the same list. Looping animations return to
 * the tail, so play goes on until no animation is left unrun, then passes to CheckBonusGameState.
 * Secondary UI is enabled unless any listed animation blocks it or a melting wild is active, and
 * it is disabled on exit.
 */
using System;
using System.Collections.Generic;

/**
 * Runs animations of symbols on reels.
 * 
 * Used to run things such as:
 *  - grant resources on reels 
 *  
 * This is a semi-mandatory animation. Some magic happens where
 * not all animations are run. Then it passes to either another
 * instance of itself or to CheckBonusGameState.
 * 
 * It also responds to meltingwild spins. 
 */
public class PlayPreBonusCheckAnimationGameState : SlotsGameState
{
	List<SlotAnimation> Animations;
	/// <summary>
	/// Set just before handing off to another instance, so ExitState leaves the running animations
	/// on screen.
	/// </summary>
	bool NextStateIsAnimation = false;

	public PlayPreBonusCheckAnimationGameState(List<SlotAnimation> anims)
	{
		Animations = anims;
	}

	public override void EnterState()
	{
		bool block = false;
		
		foreach (var anim in Animations)
		{
			if (anim.BlockSecondaryUI)
				block = true;
		}
		
		bool hasmw = false;

		if (UserManager.Instance.User.BuffManager.HasActiveMeltingWild(SlotMachine.Config.Name, SlotMachine.Config.BetResource))
			hasmw = true;
		
		if (!block && !hasmw)
			GameLogic.SecondaryUIEnabled = true;

		base.EnterState();
		
		if (Animations.Count > 0)
		{
			SlotAnimation current = Animations[0];
			current.RanOnce = true;

			if (current.UILockTime > 0)
				View.DragModeEnabled = false;
			else
				View.DragModeEnabled = true;

			// A negative duration means the animation signals its own end through
			// OnAnimationComplete, which ExitState unsubscribes.
			if (current.Duration >= 0)
			{
				View.AddTimerEntry(current.Duration, CycleAnimation);
			}
			else
			{
				View.OnAnimationComplete += OnAnimationCompleteCycle;
			}

			View.DisplayAnimation(current);
			
			if (current.Duration != 0 && !String.IsNullOrEmpty(current.Notif))
				GameLogic.UI.UpdateNotif(current.Notif);
		}
		else
		{
			View.DragModeEnabled = true;
			CycleAnimation();
		}
	}

	void OnAnimationCompleteCycle(object sender, EventArgs e)
	{
		CycleAnimation();
	}

	public override void ExitState()
	{
		GameLogic.SecondaryUIEnabled = false;
		View.OnAnimationComplete -= OnAnimationCompleteCycle;
		
		if (!NextStateIsAnimation)
		{
			View.StopAnimations(false);
		}

		base.ExitState();
	}

	void View_OnClearAnimations(object sender, EventArgs e)
	{
		Animations.RemoveAt(0);

		foreach (var a in Animations)
		{
			if (a.Mandatory)
				View.DisplayAnimation(a);
		}

		StateMachine.TransitionTo(new CheckBonusGameState());
	}

	public void CycleAnimation()
	{
		if (!Active)
			return;
		
		if (Animations.Count > 0)
		{
			SlotAnimation current = Animations[0];

			// Example: with [A (looping), B], after A the list is [B, A]; after B it is [A], and
			// since A already ran, control passes to CheckBonusGameState.
			Animations.Remove(current);

			if (current.CanLoop)
				Animations.Add(current);
		}

		if (Animations.Count == 0)
		{
			StateMachine.TransitionTo(new CheckBonusGameState());
		}
		else
		{
			if (!HasUnplayedAnimations())
			{
				StateMachine.TransitionTo(new CheckBonusGameState());
				return;
			}

			NextStateIsAnimation = true;
			StateMachine.TransitionTo(new PlayPreBonusCheckAnimationGameState(Animations));
		}
	}

	private bool HasUnplayedAnimations()
	{
		return !(Animations.Find(a => a.RanOnce == false) == null);
	}
}
