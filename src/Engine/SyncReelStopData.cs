namespace Engine
{
	/// <summary>
	/// Landing data shared by reels that stop together (under one super symbol): the first reel to stop
	/// sets it and the others land the same way.
	/// </summary>
	public class SyncReelStopData
	{
		public bool DataIsSet { get; set; }
		public int UpwardsSearch { get; set; }
		public int DownwardSearch { get; set; }
		public int LandingZoneOffset { get; set; }
	}
}
