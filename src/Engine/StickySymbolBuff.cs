/*
 * A buff that pins StuckSymbol at reel X, row Y of the window.
 */
namespace Engine
{
	public class StickySymbolBuff : Buff
	{
		public int X { get; set; }
		public int Y { get; set; }
		public Symbol StuckSymbol { get; set; }
	}
}
