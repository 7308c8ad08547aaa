/*
 * Opens the hi-lo bonus. The view gets the reward table for the bet, the bonus counters are reset,
 * and the machine draws a free starting card. The view shows the card with all buttons off. When
 * the display completes, the first choices state begins at step 0 with the machine's total picks.
 */
using Engine;
using System;
using UnityEngine;

public class StartHiLoState : BonusState
{
    int CurValue;
    double Bet;

    public StartHiLoState()
        : base()
    {
    }

    public override void EnterState()
    {
        HiLoBonusMachine machine = (Machine as HiLoBonusMachine);
        Bet = this.GetAnteOrBet(machine.Config);

        (View as HiLoBonusView).Init(machine.GetRewards(Bet));

        this.User.GetResource("Bonus").Count = 0;
        this.User.GetResource("EndBonus").Count = 0;

        (Machine as HiLoBonusMachine).GetNextValue(0, HiLoChoice.Tie, HiLoNextFilter.FreeRoll, out CurValue);
        
        (View as HiLoBonusView).DisplayValue(CurValue, true, true);
        (View as HiLoBonusView).OnDisplayCompleted += new System.Action(StartHiLoState_DisplayCompleted);
        (View as HiLoBonusView).SetButtonState(false, false, false, false);

        base.EnterState();
    }

    private void StartHiLoState_DisplayCompleted()
    {
        StateMachine.TransitionTo(new ChoicesHiLoState(Bet, CurValue, 0, (Machine as HiLoBonusMachine).GetTotalPicks()));
    }

    public override void ExitState()
    {
        (View as HiLoBonusView).OnDisplayCompleted -= new System.Action(StartHiLoState_DisplayCompleted);
        base.ExitState();
    }
}
