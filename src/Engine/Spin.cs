using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// One spin played at a bet, and what it paid.
	/// </summary>
	public class Spin
	{
		public Spin(double betAmount, SpinResult result)
		{
			BetAmount = betAmount;
			Result = result;
		}

		public double BetAmount { get; private set; }

		public SpinResult Result { get; private set; }

		/// <summary>Everything the spin's winnings paid, including what was added to them later.</summary>
		public List<Resource> AllWinnings()
		{
			List<Resource> all = new List<Resource>();
			foreach (Winning winning in Result.Winnings)
			{
				if (winning.Award != null)
				{
					all.Add(winning.Award);
				}
			}
			return all;
		}

		public double GetCreditsAwarded()
		{
			return AllWinnings().SumResource(Resource.CreditsType);
		}
	}
}
