/*
 * Holds the bet and spin logic for a group of single-line machines played together. The
 * constructor stores the config and machines and, for users in group 1 of the "BetDefault3"
 * experiment, sets the bet to a credit-based default through AdjustBet. AdjustBet places the
 * current bet on the level's bet ladder, moves along it, writes the new amount back to the user
 * and reports to OnBetChange whether further steps are possible. Spin runs every machine at the
 * same per-machine bet and saves the user once afterwards.
 */
using System;
using System.Collections.Generic;
using Engine;

public class MultiGameLogic
{
    public MultiGameLogic(Engine.MultiMachineConfig config, List<Engine.SingleLineSlotMachine> machines)
    {
        MultiMachineConfig = config;
        Machines = machines;

        int experiment = UserManager.Instance.GetExperiment("BetDefault3");

        if (experiment == 1)
        {
            AdjustBet(0, GetDefaultBet());
        }
    }

    public Engine.MultiMachineConfig MultiMachineConfig { get; private set; }
    public List<Engine.SingleLineSlotMachine> Machines { get; private set; }
    public bool AutoSpinning { get; set; }
    public Action<double, double, bool, bool> OnBetChange { get; set; }

    public bool CanSpin()
    {
        var user = UserManager.Instance.User;
        double betAmount = user.BetAmount;
        // Affordability is checked once, on the first machine, against the combined stake; e.g. a
        // bet of 100 with 3 machines needs 300.
        return Machines[0].CanSpin(betAmount * Machines.Count, user);
    }

    public List<Spin> Spin()
    {
        UserManager.Instance.LastMachineSpunInSession = this.MultiMachineConfig.Name;

        List<Spin> spins = new List<Spin>();
        User user = UserManager.Instance.User;

        foreach (var machine in Machines)
        {
            spins.Add(machine.Spin(user.BetAmount, user, new SpinOptions()));
            // Challenge progress is reported once per machine, so three machines count the bet
            // three times.
            ChallengeManager.Instance.OnBet(user.BetAmount);
        }
        
        // Saving after the loop persists all the spins in a single call.
        UserManager.Instance.Save(true);
        return spins;
    }
    
    public double AdjustBet(int direction, double current = 0, bool maxBet = false)
    {
        if (current <= 0)
        {
            current = UserManager.Instance.User.BetAmount;
        }
        List<Bet> bets = GameConfig.Instance.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum );
        int index = 0; 
        // Finds the highest ladder index whose amount is at most current; with a ladder of 10, 20,
        // 50, a current of 25 gives 1, a current below 10 gives -1, and a current above 50 gives
        // the last index.
        for (int i = 0; i < bets.Count; i++)
        {
            if (bets[i].BetAmount > current)
            {
                index = i - 1;
                break;
            }
            index = i;
        }

        if (maxBet && direction == 1)
        {
            index = bets.Count - 1;
        }
        else if (maxBet && direction == -1)
        {
            index = 0;
        }else{
            index += direction;
        }
        
        // A negative index comes from a current bet below the ladder, or from stepping down from
        // index 0; only the direction 0 case consults the default-bet rules.
        if (index < 0)
        {
            if (direction == 0)
            {
                if (GameConfig.Instance.DefaultMinBet())
                {
                    index = 0;
                }
                else if (UserManager.Instance.User.Level.LevelNum <= 1)
                {
                    // At level 1 or below, with no minimum-bet default, a too-low bet jumps to the
                    // top of the ladder.
                    index = bets.Count - 1;
                }
                else
                {
                    // there isn't a default bet, set to 
                    // first lowest bet option
                    index = 0;
                }
            }
            else
            {
                index = 0;
            }
        }
        else if (index >= bets.Count)
        {
            index = bets.Count - 1;
        }

        // These flags go to OnBetChange in decrease, then increase order.
        bool canIncrease = !(index == bets.Count - 1);
        bool canDecrease = !(index == 0);
        
        double result = bets[index].BetAmount;
        UserManager.Instance.User.BetAmount = result;

        if (OnBetChange != null)
        {
            OnBetChange(current, result, canDecrease, canIncrease);
        }
        return result;
    }
    
    public double GetDefaultBet()
    {
        int level = UserManager.Instance.User.Level.LevelNum;
        int index = 0;
        var bets = GameConfig.Instance.GetBetsForLevel(level);
        
        // Below level 5, the default is the lowest bet on the ladder.
        if (level < 5) 
        {
            return bets[index].BetAmount;
        }
        
        index = 0; // Reset for our general formula below
        double credits = UserManager.Instance.User.Credits;
        // Picks the ladder bet closest to 6% of credits; e.g. 5000 credits gives a target of 300,
        // so among 100, 250 and 500 it picks 250 (diff 50). Because the comparison is strict, a
        // tie keeps the earlier index.
        double targetAmount = credits * .06;
        
        double minDiff = System.Math.Abs(targetAmount - bets[0].BetAmount);
        
        for (int i = 0; i < bets.Count; i++)
        {
            double diff = System.Math.Abs(targetAmount - bets[i].BetAmount);
            if (diff < minDiff)
            {
                index = i;
                minDiff = diff;
            }
        }
        
        return bets[index].BetAmount;
    }
}
