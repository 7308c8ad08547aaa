/*
 * Runs a single-result wheel bonus. On entry it draws the result and the payout table from the
 * machine, gives them to the view, credits the winning and clears the Bonus and EndBonus counters.
 * When the view raises OnComplete, ExitState does the progressive jackpot bookkeeping and
 * unsubscribes itself.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class MegaWheelGameState : BonusState
{
    private string jackpot = string.Empty;
    private string machineName = string.Empty;

    public override void EnterState()
    {
        MegaWheelBonusMachine machine = Machine as MegaWheelBonusMachine;
        MegaWheelBonusView view = View as MegaWheelBonusView;
        machineName = (this.Machine as MegaWheelBonusMachine).Config.Name;

        int index = 0;
        string jackpot = string.Empty;

        // GetResult fills index and jackpot through ref. The jackpot name is copied to the field
        // because ExitState runs later and needs it to reset that jackpot.
        Resource winning = machine.GetResult(GetAnteOrBet(machine.Config), ref index, ref jackpot, UserManager.Instance.User, false);
        this.jackpot = jackpot;
        List<double> payouts = machine.GetPayouts(GetAnteOrBet(machine.Config));

        view.Init(index, winning, payouts, GetAnteOrBet(machine.Config));

        view.OnComplete += this.ExitState;

        (StateMachine as BonusStateMachine).TotalWinnings = winning.Count;

        var list = new List<Resource>() { winning };
        this.User.UpdateResources(list);
        this.User.DrainWinPoints(list);

        this.User.GetResource("Bonus").Count = 0;
        this.User.GetResource("EndBonus").Count = 0;

        base.EnterState();
    }

    public override void ExitState()
    {
        // Sessions are counted, and a won jackpot is reset, only for machines that GameLogic
        // reports as progressive. An empty jackpot string means none was hit.
        bool isProgressive = GameLogic.IsMachineProgressive(machineName);

        if (isProgressive)
        {
            this.User.IncrementJackpotSessions(machineName);

            if (!string.IsNullOrEmpty(jackpot))
            {
                this.User.ResetJackpot(machineName, jackpot);
            }
        }

        (View as MegaWheelBonusView).OnComplete -= this.ExitState;
        base.ExitState();
    }
}
