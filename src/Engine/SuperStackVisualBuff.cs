/*
 * Pairs a reel index with the symbol stacked on it.
 */
namespace Engine
{
	public class SuperStackVisualBuff : Buff
	{
		public int ReelIndex { get; set; }
		public Symbol StackedSymbol { get; set; }
	}
}
