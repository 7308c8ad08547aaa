/*
 * Runs the pachinko bonus. On entry it resets the Bonus and EndBonus counters, zeroes the total,
 * and gives the view the ante or bet and the ball count. Each reward event from the view is then
 * credited to the user.
 */
using Engine;
using System;

public class PachinkoBonusState : BonusState
{
    public PachinkoBonusState()
        : base()
    {
    }

    public override void EnterState()
    {
        User.GetResource("Bonus").Count = 0;
        User.GetResource("EndBonus").Count = 0;

        PachinkoBonusMachine machine = (Machine as PachinkoBonusMachine);

        (StateMachine as BonusStateMachine).TotalWinnings = 0;

        (View as PachinkoBonusView).OnReward += new System.Action<PachinkoReward>(PachinkoBonusState_OnReward);
        (View as PachinkoBonusView).Init(GetAnteOrBet(machine.Config), machine.GetBallCount());

        base.EnterState();
    }

    private void PachinkoBonusState_OnReward(PachinkoReward reward)
    {
        // Every reward is applied to the user whatever its type, but only credit rewards add to
        // TotalWinnings; for example, a 50-credit reward adds 50.
        User.UpdateResource(reward.Reward);
        if (reward.Reward.Name == Resource.CreditsType)
        {
            (StateMachine as BonusStateMachine).TotalWinnings += reward.Reward.Count;
        }
    }

    public override void ExitState()
    {
        (View as PachinkoBonusView).OnReward -= new System.Action<PachinkoReward>(PachinkoBonusState_OnReward);
        base.ExitState();
    }
}
