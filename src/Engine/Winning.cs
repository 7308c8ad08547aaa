namespace Engine
{
	/// <summary>
	/// Something a spin won: the pay-table row it matched, the multiplier it was paid with
	/// and what it paid.
	/// </summary>
	public class Winning
	{
		public Winning()
		{
			Multiplier = 1;
		}

		public Payout Payout { get; set; }

		public double Multiplier { get; set; }

		/// <summary>What the winning paid at the spin's bet; null when it pays nothing by itself.</summary>
		public Resource Award { get; set; }
	}
}
