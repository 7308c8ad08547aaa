/*
 * Passes when whole days since install, counted in UTC and rounded down, fall within MinDays to
 * MaxDays inclusive.
 */
using System;

public class TenureCondition : Condition
{
    public TenureCondition(int minDays, int maxDays)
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
        // A missing install date counts as now, which gives a tenure of 0.
        int tenure = (int)Math.Floor((DateTime.UtcNow - UserManager.Instance.User.Stats.InstallDate.GetValueOrDefault(DateTime.UtcNow)).TotalDays);
        return MinDays <= tenure && tenure <= MaxDays;
    }

    public const string ConfigKey = "Tenure";
}
