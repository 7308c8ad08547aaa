namespace Engine
{
	public class BundleDescription
	{
		public string Name { get; set; }

		/// <summary>"local" (shipped with the game) or "Remote" (downloaded asset bundle).</summary>
		public string LoadType { get; set; }

		/// <summary>Player level that unlocks the machine.</summary>
		public int Level { get; set; }

		public int Version { get; set; }

		/// <summary>Card text; "NEW!" and "FEATURED!" prefixes mark the card, "#" hides it.</summary>
		public string Description { get; set; }

		public string FileName { get; set; }

		/// <summary>Machine rarity.</summary>
		public int Lobby { get; set; }

		public string GetURL(string platformFolder, string versionFolder)
		{
			return PlatformConstants.REMOTE_GAME_BASE + "/Content/" + versionFolder + platformFolder + FileName;
		}
	}
}
