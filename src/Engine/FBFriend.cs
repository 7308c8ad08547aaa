/*
 * Holds one friend's identity and name parts, whether they installed, which invite and install
 * bounties were collected, and when they were last invited.
 */
using System;

namespace Engine
{
	public class FBFriend
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Gender { get; set; }
		public bool Installed { get; set; }
		public bool CollectedInviteBounty { get; set; }
		public bool CollectedInstallBounty { get; set; }
		public DateTime? LastInvite { get; set; }

		/// <summary>Gift id granted when the invited friend installs.</summary>
		public string InstallBounty { get; set; }
	}
}
