/// <summary>
/// Lists five kinds of screen, from the main slot to double or nothing.
/// </summary>
public enum ScreenType
{
	MainSlot,
	FreeSpinSlot,
	Bonus,
	Progressive,
	DoubleOrNothing
}
