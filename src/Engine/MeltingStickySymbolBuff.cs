/*
 * Extends StickySymbolBuff with turn counts and a free-spins flag, nothing more.
 */
namespace Engine
{
	public class MeltingStickySymbolBuff : StickySymbolBuff
	{
		public int TotalTurns { get; set; }
		public int TurnsRemaining { get; set; }
		public bool AwardFreeSpins { get; set; }
	}
}
