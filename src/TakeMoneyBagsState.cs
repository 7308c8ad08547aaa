/*
 * Pays out an accepted money-bags offer. It records the total, credits the user, drains win
 * points, resets Bonus, completes the view and stores a quest result. If the state machine, view
 * or machine is missing, it calls ExitState and returns early, leaving earlier steps in place.
 */
using Engine;
using System.Collections.Generic;
using UnityEngine;

public class TakeMoneyBagsState : BonusState
{
    readonly double Amount;

    public TakeMoneyBagsState(double amount)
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
        // The Amount is already the prize multiplied by the bet.
        List<Resource> winnings = new List<Resource>() { new Resource() { Count = Amount, Name = Resource.CreditsType } };

        this.User.UpdateResources(winnings);
        this.User.DrainWinPoints(winnings);
        // EndBonus is left unchanged; only Bonus is zeroed.
        this.User.GetResource("Bonus").Count = 0;

        MoneyBagsBonusView view = View as MoneyBagsBonusView;
        if (view == null)
        {
            this.ExitState();
            return;
        }

        view.CompleteBonus(Amount);

        MoneyBagsBonusMachine machine = (Machine as MoneyBagsBonusMachine);
        if (machine == null)
        {
            this.ExitState();
            return;
        }

        // base.EnterState runs only if every check above passed.
        UserManager.Instance.SetQuestResource(machine.Config.Name + "_Bonus_Result", Amount);

        base.EnterState();
    }

}
