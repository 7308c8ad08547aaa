/*
 * Passes when whole days since the user's last purchase, counted in UTC and rounded down, fall
 * within MinDays to MaxDays inclusive.
 */
using System;

public class LastPurchaseCondition : Condition
{
    public LastPurchaseCondition(int minDays, int maxDays)
    {
        MinDays = minDays;
        MaxDays = maxDays;

        // A max below 1, as given when the config omits it, means no practical upper limit.
        if (MaxDays < 1)
            MaxDays = 9999999;
    }

    public int MinDays { get; private set; }

    public int MaxDays { get; private set; }

    public override bool IsValid()
    {
        // Users with no recorded purchase fail here.
        if (!UserManager.Instance.User.Stats.LastPurchase.HasValue)
            return false;

        // Rounding down means 2.9 days since the purchase counts as 2.
        int tenure = (int)Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.LastPurchase.Value).TotalDays);
        return MinDays <= tenure && tenure <= MaxDays;
    }

    public const string ConfigKey = "LastPurchase";
}
