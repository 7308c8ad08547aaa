using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Base slot state class. Exposes common methods and properties that states use
/// </summary>
public class SlotsGameState : BaseState
{
    #region Initialization

    /// <summary>
    /// Default constructor.
    /// </summary>
    public SlotsGameState()
    {
    }
    #endregion

    #region Properties
    /// <summary>
    /// Short-hand alias for accessing state machine's SlotMachine property
    /// </summary>
    public Engine.ISlotMachine SlotMachine { get { return (StateMachine as SlotsStateMachine).SlotMachine; } }

    /// <summary>
    /// Short-hand alias for accessing state machine's View property
    /// </summary>
    public SlotMachineView View { get { return (StateMachine as SlotsStateMachine).View; } }

    /// <summary>
    /// Short-hand alias for accessing state machine's LastSpin property
    /// </summary>
    public Engine.Spin LastSpin { get { return (StateMachine as SlotsStateMachine).LastSpin; } set { (StateMachine as SlotsStateMachine).LastSpin = value; } }

    /// <summary>
    /// Short-hand alias for accessing state machine's User property input a given ScreenStateMachine
    /// </summary>
    public Engine.User User { get { return (StateMachine as SlotsStateMachine).User; } }

    /// <summary>
    /// Short-hand alias for accessing GameLogic instance and call its methods
    /// </summary>
    public GameLogic GameLogic { get { return (StateMachine as SlotsStateMachine).UI; } }

    /// <summary>
    /// Short-hand alias for accessing autospinning mode
    /// </summary>
    public bool Autospinning { get { return (StateMachine as SlotsStateMachine).Autospinning; } }
    #endregion

    #region  State cycle methods

    /// <summary>
    /// Spin attempt. Gets triggered by spin button, autospin and any other game event.
    /// If there are enough credits to spin SpinningGameState is triggered and wheels are spinning,
    /// if not, user is dropped to IdleGameState and show "Want more credits?" event
    /// </summary>
    public void AttemptSpin()
    {
        // This is recorded before the credit check, so a refused spin still counts as the last
        // machine spun. It is empty without a machine or config. Every alias used here throws if
        // StateMachine is not a SlotsStateMachine.
        UserManager.Instance.LastMachineSpunInSession = SlotMachine != null && SlotMachine.Config != null ? SlotMachine.Config.Name : string.Empty;

        // A spin costs the bet times the user's multiplier, and equal credits are enough. Example:
        // bet 10 with multiplier 3 needs at least 30 credits.
        if (StateMachine is AutoSpinSlotsStateMachine)
        {
            // Auto-spin machines skip the credit check entirely.
            StateMachine.TransitionTo(new SpinningGameState());
        }
        else if (GameLogic.Bet * UserManager.Instance.User.BetMultiplier <= UserManager.Instance.User.Credits)
            StateMachine.TransitionTo(new SpinningGameState());
        else
        {
            GameLogic.UI.DisplayOutOfCreditsDialog();
            // The level is read through the User alias, while the machine name is the value just
            // stored above.
            StatsManager.Instance.LogEvent("outOfCredits", new Dictionary<string, object>() { { "level", this.User.Level.LevelNum.ToString() }, { "machine", UserManager.Instance.LastMachineSpunInSession } }, false, 0, true);

            // IdleGameState re-subscribes to the spin button, so the player can try again.
            StateMachine.TransitionTo(new IdleGameState());
        }
    }

    /// <summary>
    /// Triggers a double or nothing animation, when a double or nothing button is pressed.
    /// </summary>
    public void TriggerDoubleOrNothing()
    {
        // Hide double or nothing button and enable watch to earn
        GameLogic.ToggleDoubleOrNothing(false);
        GameLogic.ToggleWatchToEarn(true);

        // Trigger double or nothing animation
        View.RaiseDouble();


        StateMachine.TransitionTo(new WaitGameState(new CheckForBigWinAnimationState()));
    }
    #endregion
}

/// <summary>
/// Idle state occurs after slot spin meter is full and did not reach full credit amount.
/// Triggers "Want to watch ad" post-spin hook and post-spin state.
/// </summary>
public class IdleGameState : SlotsGameState
{
    #region Initialization

    /// <summary>
    /// State class creator
    /// </summary>
    public IdleGameState()
    {
    }
    #endregion

    #region State management
    public override void EnterState()
    {
        View.DragModeEnabled = true;
        // Each += here is matched by a -= in ExitState. Entering again without exiting would
        // attach duplicate handlers.
        View.OnSpin += new EventHandler(UIBridge_Spin);
        GameLogic.OnDoubleOrNothing += new Action(TriggerDoubleOrNothing);
        // Secondary UI is enabled only without an active melting wild for this machine and bet
        // resource. ExitState always disables it.
        if (!UserManager.Instance.User.BuffManager.HasActiveMeltingWild(SlotMachine.Config.Name, SlotMachine.Config.BetResource))
            GameLogic.SecondaryUIEnabled = true;
        base.EnterState();
    }

    public override void ExitState()
    {
        View.OnSpin -= new EventHandler(UIBridge_Spin);
        GameLogic.OnDoubleOrNothing -= new Action(TriggerDoubleOrNothing);
        GameLogic.SecondaryUIEnabled = false;
        base.ExitState();
    }

    /// <summary>
    /// Spin based on what current mode is
    /// </summary>
    private void UIBridge_Spin(object sender, EventArgs e)
    {
        // Spinning occurs here.If we are in auto spin mode, we go for it, otherwise spin attempt
        if (!(StateMachine is AutoSpinSlotsStateMachine))
            AttemptSpin();
    }
    #endregion
}
