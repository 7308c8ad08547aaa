using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Schedules the timed challenges of the remote config and advances them from the player's bets,
/// spin results, hourly bonus collects and machine visits. Progress lives in the user's resources.
/// </summary>
public class ChallengeManager
{
	private static ChallengeManager instance;

	/// <summary>Fractions of the goal at which the progress toaster is shown</summary>
	private static readonly double[] ProgressIntervals = { 0.25, 0.5, 0.75 };

	public List<Challenge> Challenges = new List<Challenge>();

	public event Action<Challenge, double, double> OnChallengeProgress;
	public event Action<Challenge, double, double> OnChallengeInterval;
	public event Action<Challenge> OnChallengeCompleted;
	public event Action<Challenge> OnChallengeRedeemed;

	private double currentBet;
	private string currentMachine;

	private ChallengeManager()
	{
	}

	#region Singleton

	public static ChallengeManager Instance
	{
		get
		{
			return instance ?? (instance = new ChallengeManager());
		}
	}

	#endregion Singleton

	#region Schedule

	private static User CurrentUser
	{
		get { return UserManager.Instance.User; }
	}

	/// <summary>
	/// Challenges the player can see now: those running, and those finished in time but not yet redeemed
	/// </summary>
	public IList<Challenge> ActiveChallenges
	{
		get
		{
			User user = CurrentUser;
			DateTime now = DateTime.Now;

			if (user == null)
			{
				return new List<Challenge>();
			}

			return Challenges
				.Where(ch => ch.HasStarted(now) && !IsRedeemed(user, ch) && (!ch.HasEnded(now) || IsCompleted(user, ch)) && ch.AreConditionsValid())
				.OrderBy(ch => ch.StartTime)
				.ToList();
		}
	}

	/// <summary>
	/// The challenge shown to the player: a finished one waiting to be redeemed first, else the earliest running one
	/// </summary>
	public Challenge ActiveChallenge
	{
		get
		{
			IList<Challenge> active = ActiveChallenges;
			User user = CurrentUser;

			Challenge completed = active.FirstOrDefault(ch => IsCompleted(user, ch));
			return completed ?? active.FirstOrDefault();
		}
	}

	/// <summary>
	/// The next challenge to start, null when none is scheduled
	/// </summary>
	public Challenge NextChallenge
	{
		get
		{
			DateTime now = DateTime.Now;

			return Challenges
				.Where(ch => !ch.HasStarted(now) && ch.AreConditionsValid())
				.OrderBy(ch => ch.StartTime)
				.FirstOrDefault();
		}
	}

	#endregion Schedule

	#region Goal, reward and progress

	/// <summary>
	/// Level tier the challenge uses for this player, fixed the first time the player meets the challenge
	/// </summary>
	private int GetTier(User user, Challenge challenge)
	{
		if (user == null)
		{
			return 0;
		}

		Resource tierResource = user.GetResource(GetResourceKey(challenge, "Tier"));

		if (tierResource.Count <= 0)
		{
			tierResource.Count = challenge.GetTierForLevel(user.Level.LevelNum) + 1;
		}

		return (int)tierResource.Count - 1;
	}

	public double CalculateGoal(User user, Challenge challenge)
	{
		if (challenge == null)
		{
			return 0;
		}

		return Math.Max(1, Challenge.GetTierValue(challenge.Goals, GetTier(user, challenge)));
	}

	public Resource CalculateReward(User user, Challenge challenge)
	{
		if (challenge == null)
		{
			return null;
		}

		return new Resource
		{
			Name = challenge.RewardType,
			Count = Challenge.GetTierValue(challenge.Rewards, GetTier(user, challenge))
		};
	}

	/// <summary>
	/// Minimum bet for progress; 0 when any bet counts
	/// </summary>
	public double CalculateMinBet(User user, Challenge challenge)
	{
		if (challenge == null)
		{
			return 0;
		}

		return Challenge.GetTierValue(challenge.MinBets, GetTier(user, challenge));
	}

	public double GetProgress(User user, Challenge challenge)
	{
		if (user == null || challenge == null)
		{
			return 0;
		}

		return user.GetResource(GetResourceKey(challenge, "Progress")).Count;
	}

	/// <summary>
	/// True when the player's current bet makes progress on the challenge
	/// </summary>
	public bool IsProgressEligible(User user, Challenge challenge)
	{
		if (user == null || challenge == null)
		{
			return false;
		}

		double bet = currentBet > 0 ? currentBet : user.BetAmount;
		return bet >= CalculateMinBet(user, challenge);
	}

	public bool IsCompleted(Challenge challenge)
	{
		return IsCompleted(CurrentUser, challenge);
	}

	private bool IsCompleted(User user, Challenge challenge)
	{
		if (user == null || challenge == null)
		{
			return false;
		}

		return IsRedeemed(user, challenge) || GetProgress(user, challenge) >= CalculateGoal(user, challenge);
	}

	private bool IsRedeemed(User user, Challenge challenge)
	{
		return user.GetResource(GetResourceKey(challenge, "Redeemed")).Count > 0;
	}

	/// <summary>
	/// Grants the reward of a completed challenge; returns the reward, or null when there is nothing to redeem
	/// </summary>
	public Resource Redeem(User user, Challenge challenge)
	{
		if (user == null || challenge == null || IsRedeemed(user, challenge) || !IsCompleted(user, challenge))
		{
			return null;
		}

		Resource reward = CalculateReward(user, challenge);
		user.UpdateResource(reward);
		user.GetResource(GetResourceKey(challenge, "Redeemed")).Count = 1;

		StatsManager.Instance.LogEvent("challengeRedeemed", new Dictionary<string, object>
		{
			{ "challengeName", challenge.Key },
			{ "reward", reward.Name },
			{ "amount", reward.Count }
		});

		if (OnChallengeRedeemed != null)
		{
			OnChallengeRedeemed(challenge);
		}

		return reward;
	}

	private static string GetResourceKey(Challenge challenge, string part)
	{
		return "Challenge_" + challenge.Key + "_" + part;
	}

	private void AddProgress(User user, Challenge challenge, double amount)
	{
		if (amount <= 0)
		{
			return;
		}

		double goal = CalculateGoal(user, challenge);
		Resource progress = user.GetResource(GetResourceKey(challenge, "Progress"));
		double prevProgress = progress.Count;
		double newProgress = Math.Min(goal, prevProgress + amount);

		if (newProgress <= prevProgress)
		{
			return;
		}

		progress.Count = newProgress;

		if (OnChallengeProgress != null)
		{
			OnChallengeProgress(challenge, prevProgress, newProgress);
		}

		if (newProgress >= goal)
		{
			StatsManager.Instance.LogEvent("challengeCompleted", new Dictionary<string, object>
			{
				{ "challengeName", challenge.Key },
				{ "machine", string.IsNullOrEmpty(currentMachine) ? "none" : currentMachine }
			});

			if (OnChallengeCompleted != null)
			{
				OnChallengeCompleted(challenge);
			}
		}
		else if (ProgressIntervals.Any(f => prevProgress < goal * f && newProgress >= goal * f))
		{
			if (OnChallengeInterval != null)
			{
				OnChallengeInterval(challenge, prevProgress, newProgress);
			}
		}
	}

	/// <summary>
	/// Challenges that can make progress right now from play on the current machine at the given bet
	/// </summary>
	private List<Challenge> GetProgressableChallenges(User user, string machineName, double bet)
	{
		DateTime now = DateTime.Now;

		return Challenges
			.Where(ch => ch.IsRunning(now)
				&& ch.AreConditionsValid()
				&& !IsCompleted(user, ch)
				&& ch.IsForMachine(machineName)
				&& bet >= CalculateMinBet(user, ch))
			.ToList();
	}

	#endregion Goal, reward and progress

	#region Game events

	/// <summary>
	/// The bet selected in the machine UI
	/// </summary>
	public void SetBet(double bet)
	{
		currentBet = bet;
	}

	/// <summary>
	/// Called for every paid spin with the amount bet
	/// </summary>
	public void OnBet(double bet)
	{
		User user = CurrentUser;
		if (user == null)
		{
			return;
		}

		currentBet = bet;
		string machineName = GetCurrentMachine();

		foreach (Challenge challenge in GetProgressableChallenges(user, machineName, bet))
		{
			if (challenge is SpinChallenge)
			{
				AddProgress(user, challenge, 1);
			}
			else if (challenge is BetChallenge)
			{
				AddProgress(user, challenge, bet);
			}
		}
	}

	/// <summary>
	/// Called with the outcome of a spin: wins, winnings, big wins and win or lose streaks
	/// </summary>
	public void OnSpinResult(Spin spin, SlotConfig config)
	{
		User user = CurrentUser;
		if (user == null || spin == null)
		{
			return;
		}

		double winnings = spin.AllWinnings().Where(r => r.Name == Resource.CreditsType).Sum(r => r.Count);
		bool won = winnings > 0;
		double bet = spin.BetAmount;
		double winMultiplier = bet > 0 ? winnings / bet : 0;

		string machineName = GetCurrentMachine();
		List<Challenge> challenges = GetProgressableChallenges(user, machineName, bet);

		if (config != null && !string.IsNullOrEmpty(config.Name) && config.Name != machineName)
		{
			challenges = challenges.Union(GetProgressableChallenges(user, config.Name, bet)).ToList();
		}

		foreach (Challenge challenge in challenges)
		{
			if (challenge is WinChallenge)
			{
				if (won)
				{
					AddProgress(user, challenge, 1);
				}
			}
			else if (challenge is WinningsChallenge)
			{
				AddProgress(user, challenge, winnings);
			}
			else if (challenge is BigWinChallenge)
			{
				BigWinChallenge bigWin = (BigWinChallenge)challenge;
				double threshold = bigWin.BigWinThreshold ?? (config != null ? config.BigWinThreshold : 0);

				if (won && threshold > 0 && winMultiplier >= threshold)
				{
					AddProgress(user, challenge, 1);
				}
			}
			else if (challenge is WinStreakChallenge)
			{
				UpdateStreak(user, challenge, won, ((WinStreakChallenge)challenge).StreakLength);
			}
			else if (challenge is LoseStreakChallenge)
			{
				UpdateStreak(user, challenge, !won, ((LoseStreakChallenge)challenge).StreakLength);
			}
		}
	}

	/// <summary>
	/// Counts consecutive spins that continue the streak; each full streak is one step of progress
	/// </summary>
	private void UpdateStreak(User user, Challenge challenge, bool continuesStreak, int streakLength)
	{
		Resource streak = user.GetResource(GetResourceKey(challenge, "Streak"));

		if (!continuesStreak)
		{
			streak.Count = 0;
			return;
		}

		streak.Count++;

		if (streak.Count >= Math.Max(1, streakLength))
		{
			streak.Count = 0;
			AddProgress(user, challenge, 1);
		}
	}

	/// <summary>
	/// Called when the player collects the hourly bonus
	/// </summary>
	public void OnCollectHourly()
	{
		User user = CurrentUser;
		if (user == null)
		{
			return;
		}

		DateTime now = DateTime.Now;

		foreach (Challenge challenge in Challenges.Where(ch => ch is CollectHourlyChallenge && ch.IsRunning(now) && ch.AreConditionsValid() && !IsCompleted(user, ch)).ToList())
		{
			AddProgress(user, challenge, 1);
		}
	}

	/// <summary>
	/// Called when the player enters a machine
	/// </summary>
	public void OnEnterMachine(string machineName)
	{
		currentMachine = machineName;
	}

	private string GetCurrentMachine()
	{
		string lastSpun = UserManager.Instance.LastMachineSpunInSession;
		return string.IsNullOrEmpty(lastSpun) ? currentMachine : lastSpun;
	}

	#endregion Game events

	#region Formatting

	/// <summary>
	/// Time left in the challenge as "H:MM:SS", with days in front when over a day
	/// </summary>
	public string FormatRemainingTime(Challenge challenge)
	{
		if (challenge == null)
		{
			return string.Empty;
		}

		return FormatClock(challenge.TimeUntilEnd(DateTime.Now));
	}

	/// <summary>
	/// Time left in the challenge as "2d 5h", "5h 12m" or "12m 30s"
	/// </summary>
	public string FormatRemainingTimeShort(Challenge challenge)
	{
		if (challenge == null)
		{
			return string.Empty;
		}

		return FormatShort(challenge.TimeUntilEnd(DateTime.Now));
	}

	/// <summary>
	/// Time until the given challenge starts; for one already started, time until the next challenge starts
	/// </summary>
	public string FormatNextStartRemainingTime(Challenge challenge)
	{
		DateTime now = DateTime.Now;
		Challenge next = challenge != null && !challenge.HasStarted(now) ? challenge : NextChallenge;

		if (next == null)
		{
			return string.Empty;
		}

		return FormatClock(next.TimeUntilStart(now));
	}

	private static string FormatClock(TimeSpan time)
	{
		if (time.TotalDays >= 1)
		{
			return string.Format("{0}d {1}:{2:00}:{3:00}", time.Days, time.Hours, time.Minutes, time.Seconds);
		}

		return string.Format("{0}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
	}

	private static string FormatShort(TimeSpan time)
	{
		if (time.TotalDays >= 1)
		{
			return string.Format("{0}d {1}h", time.Days, time.Hours);
		}

		if (time.TotalHours >= 1)
		{
			return string.Format("{0}h {1}m", time.Hours, time.Minutes);
		}

		return string.Format("{0}m {1}s", time.Minutes, time.Seconds);
	}

	#endregion Formatting
}
