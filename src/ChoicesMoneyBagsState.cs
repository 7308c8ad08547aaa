/*
 * Runs the same take-or-pass loop as the deal-no-deal choices, but the machine yields a
 * whole-number prize that is scaled by the bet. Passing re-creates this state with one fewer try,
 * and taking hands the scaled amount to TakeMoneyBagsState.
 */
using Engine;
using System;
using UnityEngine;

public class ChoicesMoneyBagsState : BonusState
{
    public int RemainingTries;
    public int Prize;
    public double Amount;
    public double Bet;

    public ChoicesMoneyBagsState(double bet, int remaining)
        : base()
    {
        RemainingTries = remaining;
        Bet = bet;
    }

    private void ChoicesMoneyBagsState_OnPassDeal()
    {
        // A new instance draws a fresh prize in EnterState; for example, 2 tries left becomes 1.
        StateMachine.TransitionTo(new ChoicesMoneyBagsState(Bet, RemainingTries - 1));
    }

    private void ChoicesMoneyBagsState_OnTakeDeal()
    {
        // Only the credit amount goes forward, not the raw Prize multiplier.
        StateMachine.TransitionTo(new TakeMoneyBagsState(Amount));
    }

    public override void EnterState()
    {

        MoneyBagsBonusMachine machine = (Machine as MoneyBagsBonusMachine);

        Prize = machine.GetNextOffer();
        // For example, a prize of 5 on a bet of 20 gives an Amount of 100; the view receives both
        // values.
        Amount = Prize * Bet;

        (View as MoneyBagsBonusView).OnTakeDeal += new System.Action(ChoicesMoneyBagsState_OnTakeDeal);
        (View as MoneyBagsBonusView).OnPassDeal += new System.Action(ChoicesMoneyBagsState_OnPassDeal);
        (View as MoneyBagsBonusView).SetCurrentOffer(Amount, Prize, RemainingTries);

        base.EnterState();
    }

    public override void ExitState()
    {
        base.ExitState();
        (View as MoneyBagsBonusView).OnTakeDeal -= new System.Action(ChoicesMoneyBagsState_OnTakeDeal);
        (View as MoneyBagsBonusView).OnPassDeal -= new System.Action(ChoicesMoneyBagsState_OnPassDeal);
    }
}
