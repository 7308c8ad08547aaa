using System;
using System.Collections.Generic;
using Engine;
using Engine.Config;

/// <summary>
/// The lobby wheel as the daily bonus: free to spin whenever the bonus is due (the same clock as the coin bonus),
/// and each spin starts the clock again.
/// </summary>
public class LobbyDailyBonusWheelMachine : LobbyWheelMachine
{
	public LobbyDailyBonusWheelMachine(List<GameConfig.WheelReward> rewards, List<WheelRewardPayout> payouts, Random random, User user)
		: base(rewards, payouts, random, user)
	{
	}

	public override bool CanSpin()
	{
		return DateTime.Now - User.LastCollection > TimeSpan.FromMinutes(User.DailyBonusMinuteDuration);
	}

	protected override void UseSpin()
	{
		User.LastCollection = DateTime.Now;
	}
}
