/*
 * Pays out an accepted deal. It sets the total, credits the user and drains win points, resets
 * Bonus, tells the view and records a quest result. A missing state machine, view or machine
 * triggers ExitState and a return without base.EnterState, and any steps already done stay done.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

public class TakeDealNoDealState : BonusState
{
    readonly double Amount;

    public TakeDealNoDealState(double amount)
        : base()
    {
        this.Amount = amount;
    }

    public override void EnterState()
    {
        BonusStateMachine sm = (StateMachine as BonusStateMachine);

        if (sm == null)
        {
            this.ExitState();
            return;
        }

        sm.TotalWinnings = Amount;
        // One credit resource feeds both the balance update and the win-point drain.
        List<Resource> winnings = new List<Resource>() { new Resource() { Count = Amount, Name = Resource.CreditsType } };

        this.User.UpdateResources(winnings);
        this.User.DrainWinPoints(winnings);
        // Only the Bonus counter is reset here, not EndBonus.
        this.User.GetResource("Bonus").Count = 0;

        DealNoDealBonusView view = View as DealNoDealBonusView;
        if (view == null)
        {
            this.ExitState();
            return;
        }

        view.CompleteBonus(Amount);

        DealNoDealBonusMachine machine = (Machine as DealNoDealBonusMachine);
        if (machine == null)
        {
            this.ExitState();
            return;
        }

        // The quest key is the machine name plus "_Bonus_Result", set to the paid amount.
        UserManager.Instance.SetQuestResource(machine.Config.Name + "_Bonus_Result", Amount);

        base.EnterState();
    }
}
