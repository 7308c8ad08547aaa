using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A mystery symbol of a single-line machine: where it lands on the line it turns into one of its
	/// substitutes (the same one on every reel), drawn by weight.
	/// </summary>
	public class MysterySymbolConfig
	{
		public MysterySymbolConfig()
		{
			Substitutes = new List<string>();
			Weights = new List<double>();
		}

		/// <summary>Name of the mystery symbol.</summary>
		public string Symbol { get; set; }

		/// <summary>Names of the symbols it may turn into.</summary>
		public List<string> Substitutes { get; set; }

		/// <summary>Weight of each substitute; empty for all alike.</summary>
		public List<double> Weights { get; set; }

		public double WeightOf(int substitute)
		{
			return substitute < Weights.Count ? Weights[substitute] : 1;
		}
	}
}
