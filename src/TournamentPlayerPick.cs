using Engine;

/// <summary>
/// The player's own marker beside the ladder: his place once he has won a spin.
/// </summary>
public class TournamentPlayerPick : TournamentCardBase
{
	public tk2dTextMesh PlaceText;

	/// <summary>place is 0-based.</summary>
	public void UpdateInfo(TournamentPlayer player, int place, bool won)
	{
		ShowPlayer(player, true);
		SetText(PlaceText, won && place >= 0 ? (place + 1).Ordinal() : "--");
	}
}
