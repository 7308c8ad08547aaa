namespace Engine
{
	/// <summary>
	/// How one spin is drawn.
	/// </summary>
	public class SpinOptions
	{
		public SpinOptions()
		{
			ExpMultiplier = 1;
			Mode = SlotMachine.ManagedMode.Normal;
		}

		/// <summary>Chance (0..1) of a second draw, the better of the two being kept.</summary>
		public double LuckFactor { get; set; }

		/// <summary>Draws made again, at most, while the spin wins nothing.</summary>
		public int RetryCount { get; set; }

		public double ExpMultiplier { get; set; }

		/// <summary>Whether a managed machine draws from its result table.</summary>
		public bool ManagedMode { get; set; }

		public SlotMachine.ManagedMode Mode { get; set; }

		/// <summary>The random source of the spin; null uses the machine's own.</summary>
		public LCG PRNG { get; set; }
	}
}
