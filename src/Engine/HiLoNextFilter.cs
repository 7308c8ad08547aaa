namespace Engine
{
	/// <summary>
	/// How the next card of a Hi-Lo run is drawn: FreeRoll starts the run with any card, Good and StartGood
	/// make the guess right (StartGood leaves room to lose the next one), StartOrEnd is the run's last card.
	/// </summary>
	public enum HiLoNextFilter
	{
		FreeRoll,
		StartOrEnd,
		StartGood,
		Good
	}
}
