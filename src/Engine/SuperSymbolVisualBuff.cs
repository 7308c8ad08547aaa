/*
 * A buff that describes a super symbol at X, Y with its Size, tease offsets and a teased-miss
 * flag.
 */
using System.Collections.Generic;

namespace Engine
{
	public class SuperSymbolVisualBuff : Buff
	{
		public SuperSymbolVisualBuff()
		{
			// Starts empty, so callers can enumerate it without a null check.
			TeaseOffsets = new List<int>();
		}

		public bool IsTeasedMiss { get; set; }
		public int X { get; set; }
		public int Y { get; set; }
		public int Size { get; set; }
		public Symbol SuperSymbol { get; set; }
		public IEnumerable<int> TeaseOffsets { get; set; }
	}
}
