using System;

using UnityEngine;
using Engine;

/// <summary>
/// Free spin state. Runs automatic spins and returns to the main slot once no more spins can be afforded.
/// </summary>
public class FreeSpinGameState : GameState
{
    private double TotalWinnings;

    #region State management

    /// <summary>
    /// Default constructor.
    /// </summary>
    public FreeSpinGameState()
    {
    }

    /// <summary>
    /// Handles entering state. It sets state machine as its property and adds state
    /// to inner list.
    /// </summary>
    public override void EnterState()
    {
        base.EnterState();
        // CurrentSlot must be an AutoSpinSlotsStateMachine here, or the as casts give null and
        // these calls throw. The win meter and the run total both restart at zero on each entry.
        Game.UI.CurrentSlotMachineUI.UpdateWin(0, false, false);
        (CurrentSlot as AutoSpinSlotsStateMachine).TotalWinnings = 0;
        (CurrentSlot as AutoSpinSlotsStateMachine).View.OnCannotAffordSpin += new EventHandler(FreeSpinGameState_OnCannotAffordSpin);

        (CurrentSlot as AutoSpinSlotsStateMachine).View.SetReelSpinSpeed(CurrentSlot.View.Config.SpinningSpeed);

        (CurrentSlot as AutoSpinSlotsStateMachine).TransitionTo(new SpinningGameState());
    }

    private void FreeSpinGameState_OnCannotAffordSpin(object sender, EventArgs e)
    {
        // The total is captured before leaving, because it is added to the last spin once the
        // transition completes.
        TotalWinnings = ((AutoSpinSlotsStateMachine)CurrentSlot).TotalWinnings;

        ((AutoSpinSlotsStateMachine)CurrentSlot).View.WipeStickySymbols();
        // Buffs for this machine and bet resource are cleared when the free spins end.
        UserManager.Instance.User.BuffManager.ClearBuffs(CurrentSlot.SlotMachine.Config.Name, CurrentSlot.SlotMachine.Config.BetResource);

        ((AutoSpinSlotsStateMachine)CurrentSlot).View.OnCannotAffordSpin -= new EventHandler(FreeSpinGameState_OnCannotAffordSpin);

        // let's go back to main slot state
        Game.TransitionMidway += new EventHandler(Game_TransitionMidway);

        // Only the exact string "Quick" picks the fast flash. Any other value, including null,
        // uses the normal flash.
        if (CurrentSlot.SlotMachine.Config.FreespinTransition == "Quick")
        {
            Game.Transition(TransitionTarget.MainSlot, TransitionType.FlashWhiteFast, null, null);
        }
        else
        {
            Game.Transition(TransitionTarget.MainSlot, TransitionType.FlashWhite, null, null);
        }

        // This is attached after Transition starts, so it is only caught if completion is raised
        // later rather than during the call.
        Game.TransitionComplete += new EventHandler(Game_TransitionComplete);

        AdManager.Instance.TriggerAdHook("during_bonus_end_transition", true);
        AdManager.Instance.WaitingForPostBonusAd = true;
    }

    private void Game_TransitionMidway(object sender, EventArgs e)
    {
        Game.UI.CurrentSlotMachineUI.HideFreeSpinCount(false);

        Game.TransitionMidway -= new EventHandler(Game_TransitionMidway);
    }

    private void Game_TransitionComplete(object sender, EventArgs e)
    {
        Game.TransitionComplete -= new EventHandler(Game_TransitionComplete);

        // adding bonus winnings to last slot spin result so that when PlayingGameState triggers the update
        // we have new value to pass to the UI
        CurrentSlot.LastSpin.Result.Winnings.Add(new BonusWinning(TotalWinnings));

        // transitioning to the playing state to allow user to play again
        StateMachine.TransitionTo(new PlayingGameState());
        CurrentSlot.View.RaiseWaitComplete();
        // With autospin on, HideFreeSpinCount runs again with true after the midway call passed
        // false.
        if (Game.Autospinning)
        {
            Game.UI.CurrentSlotMachineUI.HideFreeSpinCount(true);
        }
    }

    /// <summary>
    /// Resolves entire state, removing it from state list.
    /// </summary>
    public override void ExitState()
    {
        base.ExitState();
    }
    #endregion
}
