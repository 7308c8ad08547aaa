using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A timed challenge as defined in the remote config. The subclasses name the kind of play that
/// advances it; ChallengeManager schedules it and keeps the player's progress.
/// </summary>
public class Challenge
{
	public const string AllMachines = "All";

	/// <summary>Unique name of this challenge; progress and dialog flags are stored under it</summary>
	public string Key;

	/// <summary>Description shown to the player; {0} is the goal</summary>
	public string Title;

	/// <summary>Name of the game(s) the challenge is played on, as shown to the player</summary>
	public string Target;

	/// <summary>Machines the challenge counts on; empty or "All" means any machine</summary>
	public string[] TargetMachines;

	/// <summary>Minimum bet to make progress, one per level tier (0 = no minimum)</summary>
	public List<double> MinBets;

	/// <summary>Goal to reach, one per level tier</summary>
	public List<double> Goals;

	/// <summary>Reward amount, one per level tier</summary>
	public List<double> Rewards;

	/// <summary>Resource granted as the reward</summary>
	public string RewardType;

	/// <summary>First player level of each tier, ascending; tier 0 when empty</summary>
	public List<int> LevelTiers;

	/// <summary>Local time the challenge starts</summary>
	public DateTime StartTime;

	/// <summary>Local time the challenge ends</summary>
	public DateTime EndTime;

	/// <summary>Extra conditions (experiments, payer status...) the player must meet to see the challenge</summary>
	public List<Condition> Conditions;

	public Challenge(Dictionary<string, object> value)
	{
		Key = GetString(value, "Key", GetString(value, "Name", string.Empty));
		Title = GetString(value, "Title", "{0:N0}");
		Target = GetString(value, "Target", "Any Game");
		RewardType = GetString(value, "RewardType", "Credits");

		TargetMachines = GetList(value, "TargetMachines").Select(o => Convert.ToString(o)).ToArray();
		MinBets = GetList(value, "MinBets").Select(o => Convert.ToDouble(o)).ToList();
		Goals = GetList(value, "Goals").Select(o => Convert.ToDouble(o)).ToList();
		Rewards = GetList(value, "Rewards").Select(o => Convert.ToDouble(o)).ToList();
		LevelTiers = GetList(value, "LevelTiers").Select(o => Convert.ToInt32(o)).ToList();

		if (Goals.Count == 0 && value.ContainsKey("Goal"))
		{
			Goals.Add(Convert.ToDouble(value["Goal"]));
		}

		if (Rewards.Count == 0 && value.ContainsKey("Reward"))
		{
			Rewards.Add(Convert.ToDouble(value["Reward"]));
		}

		if (MinBets.Count == 0 && value.ContainsKey("MinBet"))
		{
			MinBets.Add(Convert.ToDouble(value["MinBet"]));
		}

		StartTime = ParseDate(GetString(value, "Start", null), DateTime.MaxValue);

		if (value.ContainsKey("End"))
		{
			EndTime = ParseDate(GetString(value, "End", null), DateTime.MinValue);
		}
		else if (value.ContainsKey("Duration") && StartTime != DateTime.MaxValue)
		{
			// Duration in minutes
			EndTime = StartTime.AddMinutes(Convert.ToDouble(value["Duration"]));
		}
		else
		{
			EndTime = DateTime.MinValue;
		}

		Conditions = value.ContainsKey("Conditions") ? Condition.ParseConditions(value["Conditions"] as List<object>) : new List<Condition>();
	}

	#region Parsing

	/// <summary>
	/// Parses the list of challenges as defined in the config and produces the challenge classes
	/// </summary>
	public static List<Challenge> ParseChallenges(List<object> config)
	{
		List<Challenge> challenges = new List<Challenge>();

		if (config == null)
		{
			return challenges;
		}

		foreach (object entry in config)
		{
			Dictionary<string, object> challenge = entry as Dictionary<string, object>;

			if (challenge == null || !challenge.ContainsKey("Type"))
			{
				Debug.LogError("Challenge without a type in config");
				continue;
			}

			try
			{
				switch (challenge["Type"] as string)
				{
					case BetChallenge.ConfigKey:
						challenges.Add(new BetChallenge(challenge));
						break;
					case BigWinChallenge.ConfigKey:
						challenges.Add(new BigWinChallenge(challenge));
						break;
					case CollectHourlyChallenge.ConfigKey:
						challenges.Add(new CollectHourlyChallenge(challenge));
						break;
					case LoseStreakChallenge.ConfigKey:
						challenges.Add(new LoseStreakChallenge(challenge));
						break;
					case SpinChallenge.ConfigKey:
						challenges.Add(new SpinChallenge(challenge));
						break;
					case WinChallenge.ConfigKey:
						challenges.Add(new WinChallenge(challenge));
						break;
					case WinStreakChallenge.ConfigKey:
						challenges.Add(new WinStreakChallenge(challenge));
						break;
					case WinningsChallenge.ConfigKey:
						challenges.Add(new WinningsChallenge(challenge));
						break;
					default:
						Debug.LogError("Challenge type not recognized: " + challenge["Type"]);
						break;
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Could not parse challenge " + challenge["Type"] + ": " + e.Message);
			}
		}

		return challenges;
	}

	private static string GetString(Dictionary<string, object> value, string key, string fallback)
	{
		object raw;
		if (value.TryGetValue(key, out raw) && raw != null)
		{
			return Convert.ToString(raw);
		}

		return fallback;
	}

	private static List<object> GetList(Dictionary<string, object> value, string key)
	{
		object raw;
		if (value.TryGetValue(key, out raw))
		{
			List<object> list = raw as List<object>;
			if (list != null)
			{
				return list;
			}

			// A single value stands for a one-element list
			if (raw != null)
			{
				return new List<object> { raw };
			}
		}

		return new List<object>();
	}

	private static DateTime ParseDate(string text, DateTime fallback)
	{
		DateTime date;
		if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, out date))
		{
			return date;
		}

		return fallback;
	}

	#endregion Parsing

	#region Schedule

	public bool HasStarted(DateTime now)
	{
		return StartTime <= now;
	}

	public bool HasEnded(DateTime now)
	{
		return EndTime <= now;
	}

	/// <summary>
	/// True while the challenge's time window is open
	/// </summary>
	public bool IsRunning(DateTime now)
	{
		return HasStarted(now) && !HasEnded(now);
	}

	public bool AreConditionsValid()
	{
		return Condition.AreConditionsValid(Conditions);
	}

	public TimeSpan TimeUntilEnd(DateTime now)
	{
		return EndTime > now ? EndTime - now : TimeSpan.Zero;
	}

	public TimeSpan TimeUntilStart(DateTime now)
	{
		return StartTime > now ? StartTime - now : TimeSpan.Zero;
	}

	#endregion Schedule

	#region Targets

	/// <summary>
	/// True when play on the given machine counts for this challenge
	/// </summary>
	public bool IsForMachine(string machineName)
	{
		if (TargetMachines == null || TargetMachines.Length == 0 || Array.IndexOf(TargetMachines, AllMachines) != -1)
		{
			return true;
		}

		return !string.IsNullOrEmpty(machineName) && Array.IndexOf(TargetMachines, machineName) != -1;
	}

	/// <summary>
	/// Tier of a player of the given level: the number of LevelTiers entries reached, less one
	/// </summary>
	public int GetTierForLevel(int level)
	{
		int tier = 0;

		for (int i = 0; i < LevelTiers.Count; i++)
		{
			if (level >= LevelTiers[i])
			{
				tier = i;
			}
		}

		return tier;
	}

	/// <summary>
	/// Value of a per-tier list; tiers beyond the list use its last value
	/// </summary>
	public static double GetTierValue(List<double> values, int tier)
	{
		if (values == null || values.Count == 0)
		{
			return 0;
		}

		return values[Math.Max(0, Math.Min(tier, values.Count - 1))];
	}

	#endregion Targets

	public override string ToString()
	{
		return GetType().Name + " " + Key;
	}
}
