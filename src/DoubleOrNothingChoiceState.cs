/*
 * Waits for the player's next double-or-nothing action. It forwards the action, the running and
 * starting winnings and the round number to DoubleOrNothingResultState. On the first round only,
 * it logs an entry event with the starting winnings bucketed by the stats manager.
 */
using Engine;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DoubleOrNothingChoiceState : BonusState
{
    /// <summary>
    /// Running stake carried between rounds; the result state replaces it after each gamble.
    /// </summary>
    private double currentWinnings;
    /// <summary>
    /// The amount the game began with, kept unchanged so that the end can work out the net gain or
    /// loss.
    /// </summary>
    private double startingWinnings;
    /// <summary>
    /// Zero-based round counter; the result state passes back betNumber + 1 when it loops.
    /// </summary>
    private int betNumber;

    public DoubleOrNothingChoiceState(double winnings, double start, int number)
        : base()
    {
        betNumber = number;
        currentWinnings = winnings;
        startingWinnings = start;
    }

    public override void EnterState()
    {
        base.EnterState();

        (View as DoubleOrNothingView).OnAction += new Action<DoubleOrNothingAction>(DoubleOrNothingChoiceState_OnAction);

        // Later rounds re-enter with betNumber above 0, so the entry event is logged once per
        // game.
        if (betNumber == 0)
        {
            Dictionary<string, object> logParams = new Dictionary<string, object>{{"startingBet", StatsManager.Instance.getCreditsBucketForBets(startingWinnings)}};
            StatsManager.Instance.LogEvent("DoubleOrNothingEnter", logParams);
        }
    }

    private void DoubleOrNothingChoiceState_OnAction(DoubleOrNothingAction action)
    {
        StateMachine.TransitionTo(new DoubleOrNothingResultState(action, currentWinnings, startingWinnings, betNumber));
    }

    public override void ExitState()
    {
        base.ExitState();
        (View as DoubleOrNothingView).OnAction -= new Action<DoubleOrNothingAction>(DoubleOrNothingChoiceState_OnAction);
    }
}
