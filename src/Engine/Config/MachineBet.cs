/*
 * Pairs a name with its bets; Bets stays null unless assigned.
 */
using System.Collections.Generic;

namespace Engine.Config
{
	public class MachineBet
	{
		public string Name { get; set; }
		public List<Bet> Bets { get; set; }
	}
}
