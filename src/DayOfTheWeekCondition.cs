/*
 * Passes on listed weekdays by local time, and can report the nearest upcoming listed day.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

public class DayOfTheWeekCondition : Condition
{
    public DayOfTheWeekCondition(IEnumerable<string> days)
    {
        Days = new HashSet<DayOfWeek>();
        foreach (string day in days)
        {
            // Names are parsed case-insensitively, so monday and MONDAY both work; an unknown name
            // throws ArgumentException.
            Days.Add((DayOfWeek) Enum.Parse(typeof(DayOfWeek), day, true));
        }
    }

    public HashSet<DayOfWeek> Days { get; private set; }

    public override bool IsValid()
    {
        DayOfWeek now = DateTime.Now.DayOfWeek;
        return Days.Contains(now);
    }

    public DateTime GetNextValidDate(DateTime startDate)
    {
        List<DateTime> validDates = new List<DateTime>();
        foreach (DayOfWeek day in Days)
        {
            validDates.Add(Util.GetNextWeekday(startDate, day));
        }

        validDates.Sort((d1, d2) => d1.CompareTo(d2));
        // After the ascending sort, index 0 is the earliest candidate, returned at midnight; an
        // empty Days set makes this throw.
        return validDates[0].Date;
    }

    public const string ConfigKey = "DayOfTheWeek";
}
