/// <summary>
/// Five values naming a transition's target; MainSlot is the zero default.
/// </summary>
public enum TransitionTarget
{
	MainSlot,
	Bonus,
	Progressive,
	FreeSpinSlot,
	Double
}
