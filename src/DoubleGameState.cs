using Engine;
using System;
using System.Linq;
using UnityEngine;

public class DoubleGameState : GameState
{
    private double TotalWinnings;

    private double startingWinnings;

    private string parentMachine;

    /// <summary>
    /// Default constructor. Keeps track of the parent machine and the starting winnings.
    /// </summary>
    public DoubleGameState(string parentMachine, double winnings)
    {
        this.parentMachine = parentMachine;
        startingWinnings = winnings;
    }

    /// <summary>
    /// Handles entering state. It sets state machine as its property and adds state
    /// to inner list.
    /// </summary>
    public override void EnterState()
    {
        base.EnterState();

        CurrentBonus.View.OnComplete += new Action(View_OnComplete);
        // The first two arguments both start at the incoming winnings and the third starts at
        // zero.
        CurrentBonus.TransitionTo(new DoubleOrNothingChoiceState(startingWinnings, startingWinnings, 0));

        // The UI stays off during the gamble until transition midway or ExitState.
        Game.DeactivateUI();
    }

    private void View_OnComplete()
    {
        CurrentBonus.View.OnComplete -= new Action(View_OnComplete);

        TotalWinnings = CurrentBonus.TotalWinnings;

        Game.TransitionComplete += new EventHandler(Game_TransitionComplete);
        Game.Transition(TransitionTarget.MainSlot, TransitionType.FadeBlack, null, null);

        Game.TransitionMidway += new EventHandler(Game_TransitionMidway);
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


        // A loss is clamped so the spin's credit total never goes below zero. Example: 100 credits
        // won and a TotalWinnings of -150 gives -100, netting 0.
        double totalResourceObtained = CurrentSlot.LastSpin.AllWinnings().SumResource("Credits");
        if (totalResourceObtained + TotalWinnings < 0)
        {
            TotalWinnings = -totalResourceObtained;
        }

        User user = UserManager.Instance.User;
        string tournamentName = TournamentManger.GenerateTournamentName();
        // The result is recorded only for a tournament that exists, has started and has not
        // expired.
        if (user.HasTournamentForMachine(tournamentName) && user.HasTournamentStarted(tournamentName) && !user.HasTournamentExpired(tournamentName))
        {
            user.RecordDoubleOrNothing(tournamentName, TotalWinnings);
        }

        

        // adding bonus winnings to last slot spin result so that when PlayingGameState triggers the update
        // we have new value to pass to the UI
        CurrentSlot.LastSpin.Result.Winnings.Add(new BonusWinning(TotalWinnings));


        // manually updating UI so win meter and credits meter are updated 
        Game.UI.CurrentSlotMachineUI.UpdateWin(CurrentSlot.LastSpin.AllWinnings().SumResource("Credits"), false, false);
        Game.UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, true);


        // transitioning to the playing state to allow user to play again
        StateMachine.TransitionTo(new PlayingGameState());
        // PlayingGameState is current before the view's wait completion is raised.
        CurrentSlot.View.RaiseWaitComplete();
    }

    /// <summary>
    /// Resolves entire state, removing it from state list.
    /// </summary>
    public override void ExitState()
    {
        Game.ActivateUI();

        base.ExitState();
    }
}
