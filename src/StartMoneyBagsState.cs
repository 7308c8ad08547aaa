/*
 * Opens the money-bags bonus. It zeroes the total, fixes the bet from the ante or bet, and gives
 * the view the bet and the number of picks. On the begin event it starts the choices with NumPicks
 * tries.
 */
using Engine;
using System;
using UnityEngine;

public class StartMoneyBagsState : BonusState
{
    public double Bet;

    public StartMoneyBagsState()
        : base()
    {
    }

    public override void EnterState()
    {
        (StateMachine as BonusStateMachine).TotalWinnings = 0;

        MoneyBagsBonusMachine machine = (Machine as MoneyBagsBonusMachine);

        // The field keeps the full bet for the offers, while the view gets a truncated int, so
        // 12.5 shows as 12.
        Bet = GetAnteOrBet(machine.Config);

        (View as MoneyBagsBonusView).Bet = (int)Bet;

        base.EnterState();

        (View as MoneyBagsBonusView).SetOfferInfo(machine.Config.NumPicks);

        (View as MoneyBagsBonusView).OnBegin += new System.Action(StartMoneyBagsState_OnBegin);
    }

    private void StartMoneyBagsState_OnBegin()
    {
        // The first choices state gets every pick as its remaining tries.
        StateMachine.TransitionTo(new ChoicesMoneyBagsState(Bet, (Machine as MoneyBagsBonusMachine).Config.NumPicks));
    }

    public override void ExitState()
    {
        (View as MoneyBagsBonusView).OnBegin -= new System.Action(StartMoneyBagsState_OnBegin);
        base.ExitState();
    }
}
