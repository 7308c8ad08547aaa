using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A reel strip: its stops in order, the last followed by the first.
	/// </summary>
	public class WeightedReelLayout : List<WeightedSymbol>
	{
		public WeightedReelLayout()
		{
		}

		public WeightedReelLayout(IEnumerable<WeightedSymbol> stops) : base(stops)
		{
		}

		public double TotalWeight
		{
			get
			{
				double total = 0;
				foreach (WeightedSymbol stop in this)
				{
					total += stop.Weight;
				}
				return total;
			}
		}

		/// <summary>The stop whose weight range holds the roll, a number in [0, 1).</summary>
		public int PickStop(double roll)
		{
			double total = TotalWeight;
			if (total <= 0)
			{
				return (int)(roll * Count) % Count;
			}

			double target = roll * total;
			double sum = 0;
			for (int i = 0; i < Count; i++)
			{
				sum += this[i].Weight;
				if (target < sum)
				{
					return i;
				}
			}

			for (int i = Count - 1; i >= 0; i--)
			{
				if (this[i].Weight > 0)
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>The symbol at a position, counted from stop 0 and wrapping around.</summary>
		public Symbol SymbolAt(int position)
		{
			int index = position % Count;
			if (index < 0)
			{
				index += Count;
			}
			return this[index].Symbol;
		}
	}
}
