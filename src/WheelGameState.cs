/*
 * Runs a multi-step wheel bonus. The machine produces a queue of results and the wheel positions,
 * and the view gets both to animate. Every result is paid at once as a Credits resource, and the
 * bonus counters are cleared.
 */
using System.Collections.Generic;
using Engine;

public class WheelGameState : BonusState
{
    public override void EnterState()
    {
        (StateMachine as BonusStateMachine).TotalWinnings = 0.0;
        WheelBonusMachine machine = this.Machine as WheelBonusMachine;
        Queue<WheelResult> results = machine.GetResults(GetAnteOrBet(machine.Config));

        List<WheelPosition> positions = machine.GetPositions();

        (this.View as WheelBonusView).InitSteps(results, positions);

        double returnAmount = 0;
        List<Resource> resultList = new List<Resource>();

        foreach(WheelResult result in results)
        {
            // Each Winning multiplies the user's BetAmount, not the GetAnteOrBet stake; Winning 5
            // at bet 200 pays 1000.
            returnAmount += result.Winning * UserManager.Instance.User.BetAmount;

            resultList.Add(new Resource()
            {
                Name = "Credits",
                Count = result.Winning * UserManager.Instance.User.BetAmount
            });
        }

        (StateMachine as BonusStateMachine).TotalWinnings = returnAmount;
        this.User.UpdateResources(resultList);
        this.User.DrainWinPoints(resultList);

        this.User.GetResource("Bonus").Count = 0;
        this.User.GetResource("EndBonus").Count = 0;

        base.EnterState();
    }
}
