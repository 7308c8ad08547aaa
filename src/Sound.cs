/// <summary>
/// Names of the sounds every simple machine plays, looked up in the machine's audio, then the game's.
/// </summary>
public static class Sound
{
	/// <summary>
	/// The value is the clip name that gets looked up, so it must match that name exactly.
	/// </summary>
	public const string ReelSpin = "Reel_Spin";
	public const string ReelStop = "Reel_Stop";
}
