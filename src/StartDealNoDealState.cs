/*
 * Opens the deal-no-deal bonus. It zeroes the total, fixes the bet from the ante or bet, and after
 * the base entry shows the minimum and maximum offers and the pick count. On the begin event it
 * starts the choices with NumPicks tries.
 */
using Engine;
using System;
using UnityEngine;

public class StartDealNoDealState : BonusState
{
    public double Bet;

    public StartDealNoDealState()
        : base()
    {
    }

    public override void EnterState()
    {
        (StateMachine as BonusStateMachine).TotalWinnings = 0;

        DealNoDealBonusMachine machine = (Machine as DealNoDealBonusMachine);

        // Stored so that the begin handler passes the same bet to every offer.
        Bet = GetAnteOrBet(machine.Config);

        base.EnterState();

        (View as DealNoDealBonusView).SetOfferInfo(machine.MinOffer(Bet), machine.MaxOffer(Bet), machine.Config.NumPicks);

        (View as DealNoDealBonusView).OnBegin += new System.Action(StartDealNoDealState_OnBegin);
    }

    private void StartDealNoDealState_OnBegin()
    {
        // NumPicks is read again from the config here, and it sets the first state's remaining
        // tries.
        StateMachine.TransitionTo(new ChoicesDealNoDealState(Bet, (Machine as DealNoDealBonusMachine).Config.NumPicks));
    }

    public override void ExitState()
    {
        (View as DealNoDealBonusView).OnBegin -= new System.Action(StartDealNoDealState_OnBegin);
        base.ExitState();
    }
}
