using System.Collections.Generic;

/// <summary>
/// Multiplies the experience earned on the given machines; "All" means every machine
/// </summary>
public class BonusXPModifier : Modifier
{
	public const string ConfigKey = "BonusXP";

	public BonusXPModifier(List<string> machines, double xpMultiplier)
	{
		Machines = machines ?? new List<string>();
		XPMultiplier = xpMultiplier;
	}

	public List<string> Machines { get; private set; }

	public double XPMultiplier { get; private set; }
}
