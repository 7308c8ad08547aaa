/*
 * Passes while the local clock lies between StartDate and EndDate, both ends inclusive; the check
 * uses DateTime.Now, so the bounds are read as local time.
 */
using System;

public class DateRangeCondition : Condition
{
    public DateRangeCondition(DateTime startDate, DateTime endDate)
    {
        StartDate = startDate;
        EndDate = endDate;
    }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public override bool IsValid()
    {
        DateTime now = DateTime.Now;
        return StartDate <= now && now <= EndDate;
    }

    public const string ConfigKey = "DateRange";
}
