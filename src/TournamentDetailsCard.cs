using Engine;

/// <summary>
/// The larger card of one entrant, shown over the machine: name, picture, place and points.
/// </summary>
public class TournamentDetailsCard : TournamentCardBase
{
	public tk2dTextMesh RankText;
	public tk2dTextMesh PointsText;

	/// <summary>rank is 0-based.</summary>
	public void SetInfo(TournamentPlayer player, int rank, int points)
	{
		ShowPlayer(player, false);
		SetText(RankText, rank >= 0 ? (rank + 1).Ordinal() : "--");
		SetText(PointsText, FormatScore(points));
	}
}
