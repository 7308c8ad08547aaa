/*
 * Waits for a high or low guess on the current card value, then passes the value, the guess and
 * the step counts to ResultHiLoState.
 */
using Engine;
using System;
using UnityEngine;

public class ChoicesHiLoState : BonusState
{
    int CurValue;
    int StepCount;
    int TotalSteps;
    double Bet;

    public ChoicesHiLoState(double bet, int value, int steps, int totalSteps)
        : base()
    {
        CurValue = value;
        StepCount = steps;
        TotalSteps = totalSteps;
        Bet = bet;
    }

    public override void EnterState()
    {
        (View as HiLoBonusView).OnHiLoChoice += new Action<HiLoChoice>(ChoicesHiLoState_OnHiLoChoice);

        (View as HiLoBonusView).SetButtonState(CurValue != HiLoBonusMachine.HighestCard, CurValue != HiLoBonusMachine.LowestCard, false, false);

        base.EnterState();
    }

    private void ChoicesHiLoState_OnHiLoChoice(HiLoChoice choice)
    {
        (View as HiLoBonusView).SetButtonState(false, false, choice == HiLoChoice.High, choice == HiLoChoice.Low);
        StateMachine.TransitionTo(new ResultHiLoState(Bet, CurValue, choice, StepCount, TotalSteps));
    }

    public override void ExitState()
    {
        (View as HiLoBonusView).OnHiLoChoice -= new Action<HiLoChoice>(ChoicesHiLoState_OnHiLoChoice);
        base.ExitState();
    }
}
