namespace Engine
{
	/// <summary>
	/// A seeded linear congruential generator. LastValue is its state: an LCG made from it goes on
	/// with the same sequence, so a player's seed can be kept from one spin to the next.
	/// </summary>
	public class LCG
	{
		private const uint Multiplier = 1664525;
		private const uint Increment = 1013904223;

		public LCG(uint seed)
		{
			LastValue = seed;
		}

		public uint LastValue { get; private set; }

		public uint Next()
		{
			unchecked
			{
				LastValue = LastValue * Multiplier + Increment;
			}
			return LastValue;
		}

		/// <summary>A number in [0, 1).</summary>
		public double NextDouble()
		{
			return Next() / 4294967296.0;
		}

		/// <summary>A number from 0 to max - 1.</summary>
		public int Next(int max)
		{
			return max <= 0 ? 0 : (int)(NextDouble() * max);
		}
	}
}
