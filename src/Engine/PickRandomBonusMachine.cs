using System;
using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Pick-a-box: the player opens NumPicks of the Boxes boxes. The prizes of the picks and of the boxes left
	/// shut are drawn before the first pick.
	/// </summary>
	public class PickRandomBonusMachine : BonusMachine
	{
		public PickRandomBonusMachine(BonusBaseConfig config)
			: this(config, null)
		{
		}

		public PickRandomBonusMachine(BonusBaseConfig config, Random random)
			: base(config, random)
		{
		}

		public int BoxCount
		{
			get { return Math.Max(PickCount, Config.Boxes); }
		}

		public int PickCount
		{
			get { return Math.Max(1, Config.NumPicks); }
		}

		/// <summary>
		/// The prizes of the picks in the order they are opened; resultOrder gets what the other boxes held,
		/// shown when the picks are done.
		/// </summary>
		public Queue<Resource> BuildWinnings(double stake, out Queue<Resource> resultOrder)
		{
			Queue<Resource> winnings = new Queue<Resource>();
			for (int i = 0; i < PickCount; i++)
			{
				winnings.Enqueue(Pay(Draw(Prizes), stake));
			}

			resultOrder = new Queue<Resource>();
			for (int i = PickCount; i < BoxCount; i++)
			{
				resultOrder.Enqueue(Pay(Draw(Prizes), stake));
			}
			return winnings;
		}
	}
}
