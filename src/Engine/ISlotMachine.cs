using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// The maths of a slot machine.
	/// </summary>
	public interface ISlotMachine
	{
		SlotConfig Config { get; }

		/// <summary>Plays one spin: takes the bet from the user, draws the reels and pays the winnings to the user.</summary>
		Spin Spin(double bet, User user, SpinOptions options);

		/// <summary>The bets a player of the level may place, lowest first.</summary>
		List<Bet> GetBetsForLevel(int level);

		/// <summary>What the reels stopped at these positions would win (nothing is paid).</summary>
		Winning[] GetWinningsForStop(List<int> stops);
	}
}
