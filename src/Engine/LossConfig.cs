using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A kind of losing spin of a single-line machine and how likely it is among the losses: for each reel,
	/// the symbol the line shows on it, or null for any (a near miss names the first reels of a big win).
	/// </summary>
	public class LossConfig
	{
		public const string AnySymbol = "*";

		public LossConfig()
		{
			Pattern = new List<string>();
		}

		/// <summary>Per reel a symbol name, or null where any symbol will do.</summary>
		public List<string> Pattern { get; set; }

		public double Weight { get; set; }

		/// <summary>The symbol the line must show on the reel; null for any.</summary>
		public string SymbolForReel(int reel)
		{
			return reel < Pattern.Count ? Pattern[reel] : null;
		}
	}
}
