/*
 * Defines the base for gating rules and turns config data into concrete rule objects.
 * ParseConditions reads a list of dictionaries, picks a subclass by the Type key, and fills
 * constructor arguments from optional keys with defaults. AreConditionsValid then requires every
 * parsed rule to pass. Missing limits are passed as 0, and each range subclass's constructor
 * decides what 0 means.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

public abstract class Condition
{
    public abstract bool IsValid();

    protected Condition() {}

    /// <summary>
    /// An empty list passes; evaluation stops at the first failing condition, so later ones are not
    /// queried.
    /// </summary>
    public static bool AreConditionsValid(List<Condition> conditions)
    {
        foreach (Condition condition in conditions)
        {
            if (!condition.IsValid())
                return false;
        }

        return true;
    }

    /// <summary>
    /// Parses a list of conditions as defined in the config and produces a list of condition classes
    /// </summary>
    public static List<Condition> ParseConditions(List<object> config)
    {
        List<Condition> validConditions = new List<Condition>();

        foreach (object entry in config)
        {
            // An entry that is not a dictionary becomes null and the indexing below throws; a
            // missing Type key throws KeyNotFoundException.
            Dictionary<string, object> condition = entry as Dictionary<string, object>;

            switch (condition["Type"] as string)
            {
                case SaleCondition.ConfigKey:
                    validConditions.Add(new SaleCondition(condition["Name"] as string));
                    break;
                case HasPurchasedCondition.ConfigKey:
                    // Purchased defaults to true when absent, but a present value that is not a
                    // bool becomes false.
                    validConditions.Add(new HasPurchasedCondition(condition["Package"] as string, condition.ContainsKey("Purchased") ? (condition["Purchased"] as bool?) ?? false : true));
                    break;
                case ExperimentCondition.ConfigKey:
                    HashSet<int> variants = new HashSet<int>();
                    // MultiVariant lists several accepted variants, so [1, 2] accepts either;
                    // without it the single Variant key is required.
                    if (condition.ContainsKey("MultiVariant"))
                    {
                        List<object> variantNums = condition["MultiVariant"] as List<object>;

                        foreach (object v in variantNums)
                            variants.Add(Convert.ToInt32(v));
                    }
                    else
                        variants.Add(Convert.ToInt32(condition["Variant"]));
                    
                    validConditions.Add(new ExperimentCondition(condition["Name"] as string, variants));
                    break;
                case IsPayerCondition.ConfigKey:
                    // Same defaulting as Purchased above: absent means true, a non-bool value
                    // means false.
                    validConditions.Add(new IsPayerCondition(condition.ContainsKey("Value") ? (condition["Value"] as bool?) ?? false : true));
                    break;
                case TenureCondition.ConfigKey:
                    // Missing MinDays or MaxDays become 0; TenureCondition turns a max below 1
                    // into an open upper bound.
                    validConditions.Add(new TenureCondition(condition.ContainsKey("MinDays") ? Convert.ToInt32(condition["MinDays"]) : 0, condition.ContainsKey("MaxDays") ? Convert.ToInt32(condition["MaxDays"]) : 0));
                    break;
                case LastPurchaseCondition.ConfigKey:
                    validConditions.Add(new LastPurchaseCondition(condition.ContainsKey("MinDays") ? Convert.ToInt32(condition["MinDays"]) : 0, condition.ContainsKey("MaxDays") ? Convert.ToInt32(condition["MaxDays"]) : 0));
                    break;
                case PlayerLevelCondition.ConfigKey:
                    // A missing MaxLevel is 0, which PlayerLevelCondition widens.
                    // PlayerCreditsCondition below widens only negative maxima, so an absent
                    // MaxCredits keeps 0 as its upper limit.
                    validConditions.Add(new PlayerLevelCondition(condition.ContainsKey("MinLevel") ? Convert.ToInt32(condition["MinLevel"]) : 0, condition.ContainsKey("MaxLevel") ? Convert.ToInt32(condition["MaxLevel"]) : 0));
                    break;
                case PlayerCreditsCondition.ConfigKey:
                    validConditions.Add(new PlayerCreditsCondition(condition.ContainsKey("MinCredits") ? Convert.ToInt32(condition["MinCredits"]) : 0, condition.ContainsKey("MaxCredits") ? Convert.ToInt32(condition["MaxCredits"]) : 0));
                    break;
                case DayOfTheWeekCondition.ConfigKey:
                    // The Days key itself is required. A value that is not a list gives an empty
                    // set, which never passes, and non-string elements make the cast throw when
                    // enumerated.
                    validConditions.Add(new DayOfTheWeekCondition((condition["Days"] as List<object> ?? new List<object>()).Cast<string>()));
                    break;
                case DateRangeCondition.ConfigKey:
                    string startString = condition["Start"] as string;
                    string endString = condition["End"] as string;

                    DateTime start, end;

                    // A missing or unparseable Start becomes MaxValue and End becomes MinValue, so
                    // a bad bound makes the range never valid rather than open.
                    if (string.IsNullOrEmpty(startString))
                        start = DateTime.MaxValue;
                    else if (!DateTime.TryParse(startString, out start))
                        start = DateTime.MaxValue;

                    if (string.IsNullOrEmpty(endString))
                        end = DateTime.MinValue;
                    else if (!DateTime.TryParse(endString, out end))
                        end = DateTime.MinValue;

                    validConditions.Add(new DateRangeCondition(start, end));
                    break;
                default:
                    // Unknown types are logged and dropped, so the remaining conditions still
                    // apply without them.
                    Debug.LogError("Type not recognized: " + condition["Type"]);
                    break;
            }
        }

        return validConditions;
    }
}
