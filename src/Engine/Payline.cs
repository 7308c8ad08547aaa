using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A line across the reels: the row it takes on each reel, and the same as a mask.
	/// </summary>
	public class Payline
	{
		public Payline(List<int> rows, int visibleSymbolsPerReel)
		{
			Rows = rows;
			Mask = new MachineMask();
			foreach (int row in rows)
			{
				ReelMask reel = new ReelMask();
				for (int i = 0; i < visibleSymbolsPerReel; i++)
				{
					reel.Add(i == row);
				}
				Mask.Add(reel);
			}
		}

		/// <summary>The row (0 = top) the line takes on each reel.</summary>
		public List<int> Rows { get; private set; }

		public MachineMask Mask { get; private set; }
	}
}
