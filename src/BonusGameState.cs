using Engine;
using System;
using System.Linq;
using UnityEngine;

public class BonusGameState : GameState
{
    private double TotalWinnings;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public BonusGameState()
    {
    }

    /// <summary>
    /// Handles entering state. It sets state machine as its property and adds state
    /// to inner list.
    /// </summary>
    public override void EnterState()
    {
        base.EnterState();

        // A leftover bonus state is exited and cleared, so the TransitionTo below cannot call
        // ExitState on it a second time.
        if (CurrentBonus.CurrentState != null)
        {
            CurrentBonus.CurrentState.ExitState();
            CurrentBonus.CurrentState = null;
        }

        // The handler removes itself, so each entry adds exactly one subscription.
        CurrentBonus.View.OnComplete += new Action(View_OnComplete);

        // The first state is chosen by the machine's runtime type. A machine matching none of
        // these types starts no bonus state. If one type derives from another, the derived type
        // must be tested first.
        if ((CurrentBonus.Machine) is PickRandomBonusMachine)
        {
            CurrentBonus.TransitionTo(new PickRandomGameState());
        }
        else if ((CurrentBonus.Machine) is DealNoDealBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartDealNoDealState());
        }
        else if ((CurrentBonus.Machine) is MoneyBagsBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartMoneyBagsState());
        }
        else if ((CurrentBonus.Machine) is FindPairBonusMachine)
        {
            CurrentBonus.TransitionTo(new FindPairGameState());
        }
        else if ((CurrentBonus.Machine) is HiLoBonusMachine)
        {
            CurrentBonus.TransitionTo(new StartHiLoState());
        }
        else if ((CurrentBonus.Machine) is WheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new WheelGameState());
        }
        else if ((CurrentBonus.Machine) is PachinkoBonusMachine)
        {
            CurrentBonus.TransitionTo(new PachinkoBonusState());
        }
        else if ((CurrentBonus.Machine) is PyramidProgressiveMachine)
        {
            CurrentBonus.TransitionTo(new PyramidProgressiveGameState());
        }
        else if ((CurrentBonus.Machine) is MegaWheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new MegaWheelGameState());
        }
        else if ((CurrentBonus.Machine) is TripleWheelBonusMachine)
        {
            CurrentBonus.TransitionTo(new TripleWheelGameState());
        }
    }

    private void View_OnComplete()
    {
        CurrentBonus.View.OnComplete -= new Action(View_OnComplete);

        // The total is kept here for Game_TransitionComplete, which adds it to the last slot spin.
        TotalWinnings = CurrentBonus.TotalWinnings;

        Game.TransitionComplete += new EventHandler(Game_TransitionComplete);
        Game.Transition(TransitionTarget.MainSlot, TransitionType.FadeBlack, null, null);

        // This is subscribed after Transition starts, so it is only caught if Transition raises it
        // later rather than during the call.
        Game.TransitionMidway += new EventHandler(Game_TransitionMidway);


        AdManager.Instance.TriggerAdHook("during_bonus_end_transition", true);
        AdManager.Instance.WaitingForPostBonusAd = true;

        StatsManager.Instance.AppendHeartbeatStatsData("Bonus", Game.CurrentSlotMachine.Config.Name, 1);
    }

    private void Game_TransitionMidway(object sender, EventArgs e)
    {
        Game.TransitionMidway -= new EventHandler(Game_TransitionMidway);
        // Show UI only once transition is done
        Game.ActivateUI();
    }

    private void Game_TransitionComplete(object sender, EventArgs e)
    {
        Game.TransitionComplete -= new EventHandler(Game_TransitionComplete);

        // adding bonus winnings to last slot spin result so that when PlayingGameState triggers the update
        // we have new value to pass to the UI
        CurrentSlot.LastSpin.Result.Winnings.Add(new BonusWinning(TotalWinnings));

        // transitioning to the playing state to allow user to play again
        StateMachine.TransitionTo(new PlayingGameState());
        // PlayingGameState is already current when the view's wait completion is raised.
        CurrentSlot.View.RaiseWaitComplete();
        
    }

    /// <summary>
    /// Resolves entire state, removing it from state list.
    /// </summary>
    public override void ExitState()
    {
        // The UI is activated here as well as at transition midway, so any path out of the state
        // restores it.
        Game.ActivateUI();

        base.ExitState();
    }
}
