/*
 * Runs a pick-style bonus. The machine builds a queue of winnings together with the order in which
 * results are revealed, and the view gets both. Every winning is granted to the user as soon as
 * the state is entered.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class PickRandomGameState : BonusState
{
    public override void EnterState()
    {
        (StateMachine as BonusStateMachine).TotalWinnings = 0.0;
        PickRandomBonusMachine machine = this.Machine as PickRandomBonusMachine;

        Queue<Resource> winnings;
        Queue<Resource> resultOrder;

        winnings = machine.BuildWinnings(GetAnteOrBet(machine.Config), out resultOrder);

        IPickRandomBonusView view = this.View as IPickRandomBonusView;

        view.InitWinnings(winnings, resultOrder);

        double totalWinnings = 0;

        // Only Credits entries add to the reported total, though every entry is still granted
        // below. For example, Credits 500, FreeSpins 3 and Credits 200 report 700.
        foreach (Resource winning in winnings)
        {
            if (winning.Name == "Credits")
            {
                totalWinnings += winning.Count;
            }
        }

        (StateMachine as BonusStateMachine).TotalWinnings = totalWinnings;
        this.User.UpdateResources(winnings.ToList());
        this.User.DrainWinPoints(winnings.ToList());

        this.User.GetResource("Bonus").Count = 0;
        this.User.GetResource("EndBonus").Count = 0;

        base.EnterState();
    }

    public override void ExitState()
    {
        base.ExitState();
    }
}
