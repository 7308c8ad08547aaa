using System.Collections.Generic;

/// <summary>
/// Opens machines the player's level has not unlocked yet; "All" opens every machine
/// </summary>
public class UnlockMachinesModifier : Modifier
{
	public const string ConfigKey = "UnlockMachines";

	public UnlockMachinesModifier(List<string> machines)
	{
		Machines = machines ?? new List<string>();
	}

	public List<string> Machines { get; private set; }
}
