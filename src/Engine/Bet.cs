namespace Engine
{
	public class Bet
	{
		public double BetAmount { get; set; }

		/// <summary>Player level from which the bet is offered.</summary>
		public int Level { get; set; }
	}
}
