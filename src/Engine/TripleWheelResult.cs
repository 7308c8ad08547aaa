using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A spin of the triple wheel: the slice each wheel stopped at, the bet and what the spin pays.
	/// </summary>
	public class TripleWheelResult
	{
		public TripleWheelResult()
		{
			Indexes = new List<int>();
			JackpotType = string.Empty;
		}

		public List<int> Indexes { get; set; }

		public double Bet { get; set; }

		/// <summary>The jackpot won; empty when none.</summary>
		public string JackpotType { get; set; }

		/// <summary>The jackpot's value when one was won.</summary>
		public double JackpotAmount { get; set; }

		/// <summary>Credits of the first wheel times the multipliers of the others.</summary>
		public double Credits { get; set; }
	}
}
