using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A machine level reached through machine XP, and the credits it paid.
	/// </summary>
	public class MachineLevelUp
	{
		public MachineLevelUp()
		{
			Level = new MachineLevel();
		}

		public MachineLevel Level { get; set; }

		public double GrantedCredits { get; set; }

		/// <summary>One row of a machine's level ladder.</summary>
		public class MachineLevel
		{
			public MachineLevel()
			{
				DailyBonusCreditReward = new List<double>();
			}

			/// <summary>The daily bonus the level pays, by machine rarity (index rarity - 1).</summary>
			public List<double> DailyBonusCreditReward { get; set; }
		}
	}
}
