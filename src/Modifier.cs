using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A gameplay change that a game event applies while it is active
/// </summary>
public abstract class Modifier
{
	protected Modifier()
	{
	}

	/// <summary>
	/// Parses a list of modifiers as defined in the config and produces the modifier classes
	/// </summary>
	public static List<Modifier> ParseModifiers(List<object> config)
	{
		List<Modifier> modifiers = new List<Modifier>();

		// A missing config yields no modifiers.
		if (config == null)
		{
			return modifiers;
		}

		foreach (object entry in config)
		{
			Dictionary<string, object> modifier = entry as Dictionary<string, object>;

			// Entries with no type are logged and skipped, as are unknown types.
			if (modifier == null || !modifier.ContainsKey("Type"))
			{
				Debug.LogError("Modifier without a type in config");
				continue;
			}

			switch (modifier["Type"] as string)
			{
				case UnlockMachinesModifier.ConfigKey:
					modifiers.Add(new UnlockMachinesModifier(ParseMachines(modifier)));
					break;
				case HourlyBonusModifier.ConfigKey:
					modifiers.Add(new HourlyBonusModifier(
						modifier.ContainsKey("CooldownMultiplier") ? Convert.ToDouble(modifier["CooldownMultiplier"]) : 1.0,
						modifier.ContainsKey("CreditsMultiplier") ? Convert.ToDouble(modifier["CreditsMultiplier"]) : 1.0));
					break;
				case BonusXPModifier.ConfigKey:
					modifiers.Add(new BonusXPModifier(ParseMachines(modifier),
						modifier.ContainsKey("XPMultiplier") ? Convert.ToDouble(modifier["XPMultiplier"]) : 1.0));
					break;
				default:
					Debug.LogError("Modifier type not recognized: " + modifier["Type"]);
					break;
			}
		}

		return modifiers;
	}

	private static List<string> ParseMachines(Dictionary<string, object> modifier)
	{
		if (!modifier.ContainsKey("Machines"))
		{
			// With no machine list, the modifier applies to "All".
			return new List<string> { "All" };
		}

		List<object> machines = modifier["Machines"] as List<object>;
		if (machines == null)
		{
			// A single value becomes a one-machine list.
			return new List<string> { Convert.ToString(modifier["Machines"]) };
		}

		return machines.Select(m => Convert.ToString(m)).ToList();
	}

	/// <summary>
	/// The modifier of the given kind applied by the active game event, null when none
	/// </summary>
	public static T GetActive<T>() where T : Modifier
	{
		GameEvent activeEvent = GameEventManager.Instance.ActiveEvent;
		if (activeEvent == null)
		{
			return null;
		}

		// Only the first modifier of this kind counts. The result is null when there is no active
		// event or it has none of this kind.
		return activeEvent.Modifiers.OfType<T>().FirstOrDefault();
	}
}
