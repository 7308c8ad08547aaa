using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// What the machine suggests for presenting a spin: the chance of each hype moment,
	/// the best paying payout of the spin and the reel of a near hit.
	/// </summary>
	public class HypeHint
	{
		public Dictionary<HypeType, double> ChanceMap { get; set; }
		public NearHit NearHit { get; set; }
		public Payout Payout { get; set; }
	}
}
