using System.Collections.Generic;

namespace Engine.Config
{
	/// <summary>
	/// What completing every trial of a group pays.
	/// </summary>
	public class AchievementGroupReward
	{
		public AchievementGroupReward()
		{
			Reward = new List<Resource>();
		}

		/// <summary>The group (tier) it is paid for, from 1.</summary>
		public int Group { get; set; }

		/// <summary>Text of the dialog that announces the reward.</summary>
		public string RewardText { get; set; }

		public List<Resource> Reward { get; set; }

		/// <summary>Resource set to 1 once the reward has been collected.</summary>
		public string GetCollectionToken()
		{
			return "TrialGroup_" + Group + "_Collected";
		}

		public bool IsCollected(User user)
		{
			return user.GetResource(GetCollectionToken()).Count > 0;
		}

		/// <summary>Grants the reward once; false when it had been collected already.</summary>
		public bool Collect(User user)
		{
			if (IsCollected(user))
			{
				return false;
			}

			user.GetResource(GetCollectionToken()).Count = 1;
			user.UpdateResources(Reward);
			return true;
		}
	}
}
