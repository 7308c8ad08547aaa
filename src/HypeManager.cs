/*
 * Picks at most one hype effect for a spin by rolling against the per-type chances in the spin's
 * hint, then builds the matching HypeEffect subclass with the spin's context attached. Returns
 * null when there is no hint or chance map, when the Hype experiment value is 0, or when the roll
 * falls past every listed chance.
 */
using System.Collections.Generic;
using Engine;

public class HypeManager
{
	/// <summary>
	/// Each hype type must map to a HypeEffect subclass with a parameterless constructor;
	/// CreateHypeInstance throws for unmapped types.
	/// </summary>
	private static Dictionary<HypeType, System.Type> HypeMap = new Dictionary<HypeType, System.Type>
	{
		{ HypeType.RespinSingle, typeof(RespinSingleHype) },
		{ HypeType.RespinAll, typeof(RespinAllHype) },
		{ HypeType.SuperSpin, typeof(SuperSpinHype) },
		{ HypeType.SlowTease, typeof(SlowTeaseHype) }
	};

	private static System.Random Rand = new System.Random();

	public HypeEffect CreateHypeForSpinResults(SpinResult spinResult, ISlotMachine slotMachine)
	{
		HypeHint hint = spinResult.HypeHint;
		if (hint == null || hint.ChanceMap == null)
			return null;
		if (UserManager.Instance.GetExperiment("Hype") == 0)
			return null;

		// Cumulative sampling over types in AllTypes order: with chances 0.1 then 0.2, a roll of
		// 0.25 fails 0.1, passes 0.3 and picks the second type, while a roll of 0.5 picks nothing.
		double roll = Rand.NextDouble();
		double cumulative = 0d;
		foreach (HypeType hypeType in HypeTypeHelper.AllTypes())
		{
			if (!hint.ChanceMap.ContainsKey(hypeType))
				continue;
			double chance = hint.ChanceMap[hypeType];
			if (roll < chance + cumulative)
				return CreateHypeInstance(hypeType, slotMachine, spinResult.Winnings.Count > 0, spinResult);
			cumulative += chance;
		}
		return null;
	}

	private HypeEffect CreateHypeInstance(HypeType hypeType, ISlotMachine slotMachine, bool isHit, SpinResult spinResult)
	{
		if (!HypeMap.ContainsKey(hypeType))
			throw new System.Exception("Could not find hype type " + hypeType + " inside HypeManager's HypeMap. This makes sure the hype behavior is defined");

		HypeEffect hype = (HypeEffect)System.Activator.CreateInstance(HypeMap[hypeType]);
		hype.Type = hypeType;
		hype.Machine = slotMachine;
		hype.SlotConfig = slotMachine.Config;
		hype.IsHit = isHit;
		hype.Result = spinResult;
		return hype;
	}
}
