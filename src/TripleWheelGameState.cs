/*
 * Runs a three-wheel bonus. It hides the dialog layer, gets a result from the machine along with
 * its combined winning, hands both to the view and credits the winning on entry. When the view
 * completes, ExitState shows the dialog layer again and does jackpot bookkeeping for progressive
 * machines, then unsubscribes.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class TripleWheelGameState : BonusState
{
    private string jackpot = string.Empty;
    private string machineName = string.Empty;

    public override void EnterState ()
    {
        BonusStateMachine machine = StateMachine as BonusStateMachine;
        machine.UI.UI.HideDialogLayer();

        TripleWheelBonusMachine bonusMachine = Machine as TripleWheelBonusMachine;
        TripleWheelBonusView view = View as TripleWheelBonusView;
        machineName = (Machine as TripleWheelBonusMachine).Config.Name;

        TripleWheelResult result = bonusMachine.GetResult(GetAnteOrBet(bonusMachine.Config), UserManager.Instance.User, false);
        Resource winning = bonusMachine.CalculateWins(result);
        // JackpotType is kept for ExitState. An empty value means no jackpot was hit, so nothing
        // is reset.
        jackpot = result.JackpotType;

        view.Init(result, winning, GetAnteOrBet(bonusMachine.Config));

        // ExitState removes this handler when it runs, so each entry leaves one subscription for
        // one completion.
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
        bool isProgressive = GameLogic.IsMachineProgressive(machineName);

        if (isProgressive)
        {
            BonusStateMachine machine = StateMachine as BonusStateMachine;
            machine.UI.UI.ShowDialogLayer();

            this.User.IncrementJackpotSessions(machineName);

            if (!string.IsNullOrEmpty(jackpot))
            {
                this.User.ResetJackpot(machineName, jackpot);
            }
        }

        (View as TripleWheelBonusView).OnComplete -= this.ExitState;
        base.ExitState();
    }
}
