using Engine;

/// <summary>
/// What a double-or-nothing player did: took his winnings, or bet them on a colour or a suit.
/// </summary>
public class DoubleOrNothingAction
{
	public DoubleOrNothingAction()
	{
		DoubleSelection = DoubleOrNothingColor.None;
		QuadSelection = DoubleOrNothingCard.None;
	}

	public bool TakeWinnings { get; set; }

	public DoubleOrNothingColor DoubleSelection { get; set; }

	public DoubleOrNothingCard QuadSelection { get; set; }
}
