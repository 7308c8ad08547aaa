namespace Engine
{
	/// <summary>
	/// The sound played for a win of MinWin to MaxWin times the bet.
	/// </summary>
	public class WinSound
	{
		public double MinWin { get; set; }
		public double MaxWin { get; set; }
		public string SoundName { get; set; }
	}
}
