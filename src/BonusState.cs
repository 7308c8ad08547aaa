/*
 * Base state for bonus rounds. It reaches the owning BonusStateMachine's view, machine and user,
 * and it works out the stake that each bonus pays against.
 */
using Engine;
using UnityEngine;

public class BonusState : BaseState
{
    public IBonusView View
    {
        get
        {
            return (StateMachine as BonusStateMachine).View;
        }
    }

    public BonusMachine Machine
    {
        get
        {
            return (StateMachine as BonusStateMachine).Machine;
        }
    }

    public User User
    {
        get
        {
            return (StateMachine as BonusStateMachine).User;
        }
    }

    protected double GetAnteOrBet(BonusBaseConfig config)
    {
        double result;

        // With UseAnteResource set, the stake is the whole count stored under a key built from the
        // config name (config Wheel reads BonusFragmentWheelAnte), and a resource with the negated
        // count is then passed to UpdateResource. Otherwise the stake is BetAmount times
        // BetMultiplier.
        if (config.UseAnteResource)
        {
            string resourceKey = "BonusFragment" + config.Name + "Ante";
            result = this.User.GetResource(resourceKey).Count;
            Resource resource = new Resource();
            resource.Name = resourceKey;
            resource.Count = -result;
            this.User.UpdateResource(resource);
        }
        else
        {
            result = this.User.BetAmount * this.User.BetMultiplier;
        }

        return result;
    }
}
