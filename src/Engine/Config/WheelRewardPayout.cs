using System.Collections.Generic;

namespace Engine.Config
{
	public class WheelRewardPayout
	{
		public WheelRewardPayout()
		{
			Payouts = new Dictionary<WheelRewardType, double>();
		}

		/// <summary>The lowest player level the row is for.</summary>
		public int Level { get; set; }

		public double LevelUpSpinReward { get; set; }

		/// <summary>What each wheel reward is worth at this level (credits, exp or spins).</summary>
		public Dictionary<WheelRewardType, double> Payouts { get; set; }
	}
}
