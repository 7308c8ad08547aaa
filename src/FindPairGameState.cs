/*
 * Resolves the whole find-pair bonus on entry. The machine builds queues of winning and
 * non-winning graphics from the ante or bet, and the view receives both queues. The last winning
 * entry is taken as the total, recorded on the state machine, credited to the user and drained
 * from win points. The Bonus and EndBonus counters are then reset.
 */
using Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FindPairGameState : BonusState
{
    public FindPairGameState()
        : base()
    {

    }

    public override void EnterState()
    {
        (StateMachine as BonusStateMachine).TotalWinnings = 0;

        FindPairBonusMachine machine = (Machine as FindPairBonusMachine);

        Queue<GraphicAndResource> nonWins;

        // nonWins is filled through the out parameter, alongside the returned winning queue.
        Queue<GraphicAndResource> wins = machine.BuildWinnings(this.GetAnteOrBet(machine.Config), out nonWins);
        foreach (var item in wins.ToList())
        {
            Debug.Log("Fill: " + item.Count);
        }

        foreach (var item in nonWins.ToList())
        {
            Debug.Log("NonWin: " + item.Count);
        }
        
        (View as FindPairBonusView).InitWinnings(wins, nonWins);
        
        // The final queued winning entry is treated as the total; Last throws if wins is empty.
        Resource totalWins = wins.ToList().Last();
        (StateMachine as BonusStateMachine).TotalWinnings = totalWins.Count;
        this.User.UpdateResource(totalWins);
        this.User.DrainWinPoints(new List<Resource>() { totalWins });

        // Both counters are zeroed before base.EnterState runs.
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        base.EnterState();
    }
}
