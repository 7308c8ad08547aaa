using System.Collections.Generic;

namespace Engine.Config
{
	/// <summary>
	/// A high-roller trial: reach a target on a tracked user resource, then collect the reward.
	/// Trials come in groups; a group opens once every trial of the groups before it is complete.
	/// </summary>
	public class Achievement
	{
		public Achievement()
		{
			Reward = new List<Resource>();
		}

		public string Id { get; set; }

		/// <summary>The group (tier) the trial belongs to, from 1.</summary>
		public int Group { get; set; }

		public string Title { get; set; }
		public string Description { get; set; }

		/// <summary>User resource that measures progress.</summary>
		public string TrackedResource { get; set; }

		/// <summary>Value of the tracked resource that completes the trial.</summary>
		public double Target { get; set; }

		public List<Resource> Reward { get; set; }

		/// <summary>Resource set to 1 once the reward has been collected.</summary>
		public string GetCollectionToken()
		{
			return "Trial_" + Id + "_Collected";
		}

		public double GetProgress(User user)
		{
			if (string.IsNullOrEmpty(TrackedResource))
			{
				return 0;
			}
			return user.GetResource(TrackedResource).Count;
		}

		public bool IsCollected(User user)
		{
			return user.GetResource(GetCollectionToken()).Count > 0;
		}

		public bool IsComplete(User user)
		{
			return IsCollected(user) || GetProgress(user) >= Target;
		}

		/// <summary>Grants the reward of a complete trial, once; false when there was nothing to collect.</summary>
		public bool Collect(User user)
		{
			if (IsCollected(user) || !IsComplete(user))
			{
				return false;
			}

			user.GetResource(GetCollectionToken()).Count = 1;
			user.UpdateResources(Reward);
			return true;
		}
	}
}
