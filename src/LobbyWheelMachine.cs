using System;
using System.Collections.Generic;
using Engine;
using Engine.Config;

/// <summary>
/// The lobby's prize wheel: each spin lands on a weighted reward whose worth comes from the payout row of the
/// player's level. A spin costs one of the spins the player holds (the SpinAmountKey resource).
/// </summary>
public class LobbyWheelMachine
{
	public static string SpinAmountKey = "LobbyWheelSpins";

	public LobbyWheelMachine(List<GameConfig.WheelReward> rewards, List<WheelRewardPayout> payouts, Random random, User user)
	{
		Rewards = rewards ?? new List<GameConfig.WheelReward>();
		Payouts = payouts ?? new List<WheelRewardPayout>();
		Random = random ?? new Random();
		User = user;
	}

	protected List<GameConfig.WheelReward> Rewards { get; private set; }
	protected List<WheelRewardPayout> Payouts { get; private set; }
	protected Random Random { get; private set; }
	protected User User { get; private set; }

	public int SpinsLeft
	{
		get { return (int)User.GetResource(SpinAmountKey).Count; }
	}

	public virtual bool CanSpin()
	{
		return SpinsLeft > 0;
	}

	/// <summary>What each reward is worth to the player now: the payout row of the highest level he has reached.</summary>
	public Dictionary<WheelRewardType, double> GetPayoutMap()
	{
		WheelRewardPayout row = null;
		int level = User.Level.LevelNum;
		foreach (WheelRewardPayout payout in Payouts)
		{
			bool reached = payout.Level <= level;
			bool rowReached = row != null && row.Level <= level;
			if (row == null || (reached && (!rowReached || payout.Level > row.Level)) || (!reached && !rowReached && payout.Level < row.Level))
			{
				row = payout;
			}
		}
		return row == null ? new Dictionary<WheelRewardType, double>() : new Dictionary<WheelRewardType, double>(row.Payouts);
	}

	/// <summary>Spins the wheel and grants what it lands on; null when the player cannot spin.</summary>
	public LobbyWheelResult Spin()
	{
		if (!CanSpin() || Rewards.Count == 0)
		{
			return null;
		}

		GameConfig.WheelReward reward = PickReward();
		double payout;
		GetPayoutMap().TryGetValue(reward.RewardType, out payout);

		LobbyWheelResult result = new LobbyWheelResult { WheelReward = reward, Payout = payout };
		UseSpin();
		switch (reward.RewardType)
		{
			case WheelRewardType.HugeExpReward:
			case WheelRewardType.JumboExpReward:
				User.Exp += payout;
				User.CheckLevelUp();
				result.ExpGain = payout;
				break;
			case WheelRewardType.PlusOneSpin:
				result.SpinGain = Math.Max(1, (int)payout);
				User.GetResource(SpinAmountKey).Count += result.SpinGain;
				break;
			default:
				User.Credits += payout;
				result.CreditGain = payout;
				break;
		}

		User.Stats.WheelSpinCount++;
		return result;
	}

	/// <summary>Takes the spin's cost.</summary>
	protected virtual void UseSpin()
	{
		User.GetResource(SpinAmountKey).Count -= 1;
	}

	private GameConfig.WheelReward PickReward()
	{
		double total = 0;
		foreach (GameConfig.WheelReward reward in Rewards)
		{
			total += Math.Max(0, reward.Weight);
		}

		double roll = Random.NextDouble() * total;
		foreach (GameConfig.WheelReward reward in Rewards)
		{
			roll -= Math.Max(0, reward.Weight);
			if (roll < 0)
			{
				return reward;
			}
		}
		return Rewards[Rewards.Count - 1];
	}
}
