/*
 * Extension methods on User that read and add VIP points, held as the user resource named
 * VIPPoints, and map the point total to a tier index. Adding points also keeps a running total per
 * source in the user's stats.
 */
using System.Collections.Generic;
using Engine;

public static class VIPUserEx
{
	public const string VIPPointsResource = "VIPPoints";

	/// <summary>Index of the highest tier whose point requirement the player meets.</summary>
	public static int CalculateVIPTier(this User u, VIPTier[] tiers = null)
	{
		if (tiers == null)
		{
			VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
			tiers = config != null ? config.Tiers : null;
		}
		if (tiers == null || u == null)
		{
			return 0;
		}

		double points = GetVIPPoints(u);
		int tier = 0;
		// The last tier met wins, not the one with the highest requirement: requirements 0, 100
		// and 50 with 120 points give 2.
		for (int i = 0; i < tiers.Length; i++)
		{
			if (tiers[i].PointRequirement <= points)
			{
				tier = i;
			}
		}
		return tier;
	}

	public static double GetVIPPoints(this User u)
	{
		return u.GetResource(VIPPointsResource).Count;
	}

	public static void AddVIPPoints(this User u, int points, string source)
	{
		u.GetResource(VIPPointsResource).Count += points;

		Dictionary<string, double> inflow = u.Stats.VIPPointInflow;
		double current;
		inflow.TryGetValue(source, out current);
		inflow[source] = current + points;
	}
}
