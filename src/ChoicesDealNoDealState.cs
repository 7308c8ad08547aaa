/*
 * Shows one deal offer per state instance. On entry it asks the machine for the next offer on the
 * bet and shows it with the tries left. It then waits for the view's take or pass event. Passing
 * builds a fresh state with one fewer try, and taking hands the shown amount to
 * TakeDealNoDealState.
 */
using Engine;
using System;
using UnityEngine;

public class ChoicesDealNoDealState : BonusState
{
    public int RemainingTries;
    public double Amount;
    public double Bet;

    public ChoicesDealNoDealState(double bet, int remaining)
        : base()
    {
        RemainingTries = remaining;
        Bet = bet;
    }

    private void ChoicesDealNoDealState_OnPassDeal()
    {
        // Each pass re-enters this class, so GetNextOffer runs again on the same bet while the
        // count drops by one; for example, 3 tries left becomes 2.
        StateMachine.TransitionTo(new ChoicesDealNoDealState(Bet, RemainingTries - 1));
    }

    private void ChoicesDealNoDealState_OnTakeDeal()
    {        
        StateMachine.TransitionTo(new TakeDealNoDealState(Amount));
    }

    public override void EnterState()
    {

        DealNoDealBonusMachine machine = (Machine as DealNoDealBonusMachine);

        // The offer is kept in Amount so that the take handler pays exactly the value that was
        // shown.
        Amount = machine.GetNextOffer(Bet);

        (View as DealNoDealBonusView).OnTakeDeal += new System.Action(ChoicesDealNoDealState_OnTakeDeal);
        (View as DealNoDealBonusView).OnPassDeal += new System.Action(ChoicesDealNoDealState_OnPassDeal);
        (View as DealNoDealBonusView).SetCurrentOffer(Amount, RemainingTries);

        base.EnterState();
    }

    public override void ExitState()
    {
        base.ExitState();
        (View as DealNoDealBonusView).OnTakeDeal -= new System.Action(ChoicesDealNoDealState_OnTakeDeal);
        (View as DealNoDealBonusView).OnPassDeal -= new System.Action(ChoicesDealNoDealState_OnPassDeal);
    }
}
