using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// What a spin drew and won.
	/// </summary>
	public class SpinResult
	{
		public SpinResult()
		{
			Winnings = new List<Winning>();
			FinalPositions = new List<int>();
			AnticipationResults = new AnticipationResults();
			RespinSymbolLanding = new List<RespinLanding>();
		}

		public List<Winning> Winnings { get; set; }

		/// <summary>For each reel, the strip index of the symbol on the top visible row.</summary>
		public List<int> FinalPositions { get; set; }

		/// <summary>Experience the spin granted.</summary>
		public double SpinExp { get; set; }

		public AnticipationResults AnticipationResults { get; set; }

		/// <summary>How the spin may be presented; null for none.</summary>
		public HypeHint HypeHint { get; set; }

		/// <summary>Mystery symbols to reveal; null when none landed.</summary>
		public MysteryReveal MysteryReveal { get; set; }

		public List<RespinLanding> RespinSymbolLanding { get; set; }
	}
}
