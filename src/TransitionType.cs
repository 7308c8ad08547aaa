/// <summary>
/// Six ways a transition can run; Flip is the zero default.
/// </summary>
public enum TransitionType
{
	Flip,
	FlashWhite,
	FlashWhiteFast,
	FlashWhiteSuperFast,
	FadeBlack,
	Instant
}
