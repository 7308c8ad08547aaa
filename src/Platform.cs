/// <summary>
/// Platforms the game's code tells apart; only Android is listed.
/// </summary>
public enum Platform
{
	Android
}
