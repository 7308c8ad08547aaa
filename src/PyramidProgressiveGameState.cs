/*
 * Runs a progressive pick bonus. The machine builds winnings for the user and the view shows them.
 * The winnings are summed into TotalWinnings, counting credits plus the current value of any
 * jackpot won, and are then granted. Jackpot resource counters are turned into credits and the
 * bonus counters are cleared. After the progressive UI is shown, ExitState runs on the view's
 * OnComplete; it counts the session and resets the jackpot that was won.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class PyramidProgressiveGameState : BonusState
{
    private string jackpot = string.Empty;
    private string machineName = string.Empty;

    public override void EnterState()
    {
        BonusStateMachine machine = StateMachine as BonusStateMachine;
        machine.TotalWinnings = 0.0;
        PyramidProgressiveMachine bonusMachine = this.Machine as PyramidProgressiveMachine;

        Queue<Resource> winnings;
        Queue<Resource> resultOrder;

        winnings = bonusMachine.BuildWinnings(this.User, GetAnteOrBet(bonusMachine.Config), out resultOrder);
        machineName = (this.Machine as PyramidProgressiveMachine).Config.Name;

        IProgressiveBonusView view = this.View as IProgressiveBonusView;

        view.InitWinnings(winnings, resultOrder);

        double totalWinnings = 0;

        foreach (Resource winning in winnings)
        {
            if (winning.Name == "Credits")
            {
                totalWinnings += winning.Count;
            }
            else if (winning.Name.Contains("Jackpot"))
            {
                jackpot = winning.Name;
                totalWinnings += this.User.GetJackpot(machineName, winning.Name, 0);
                this.User.GetResource("JackpotsWon").Count += 1;
            }
        }

        machine.TotalWinnings = totalWinnings;
        this.User.UpdateResources(winnings.ToList());
        this.User.DrainWinPoints(winnings.ToList());

        this.User.GetResource("Bonus").Count = 0;
        this.User.GetResource("MoveUp").Count = 0;
        this.User.GetResource("EndBonus").Count = 0;

        HandleJackpot(machineName, "MiniJackpot");
        HandleJackpot(machineName, "MajorJackpot");
        HandleJackpot(machineName, "GrandJackpot");

        (this.View as PyramidProgressiveBonusView).OnComplete += this.ExitState;
        base.EnterState();
        machine.UI.UI.CurrentSlotMachineUI.ShowProgressiveUI();
    }

    /// <summary>
    /// A positive count on the named jackpot resource is zeroed and paid out as Credits equal to
    /// GetJackpot for this machine. ResetJackpot only runs later, in ExitState.
    /// </summary>
    private void HandleJackpot(string machineName, string jackpot)
    {
        if (this.User.GetResource(jackpot).Count > 0)
        {
            this.User.GetResource(jackpot).Count = 0;
            this.User.UpdateResource(new Resource() { Name = "Credits", Count = this.User.GetJackpot(machineName, jackpot, 0) });
        }
    }

    public override void ExitState()
    {
        this.User.IncrementJackpotSessions(machineName);

        if (!string.IsNullOrEmpty(jackpot))
        {
            this.User.ResetJackpot(machineName, jackpot);
        }

        (this.View as PyramidProgressiveBonusView).OnComplete -= this.ExitState;
        base.ExitState();
    }
}
