namespace Engine
{
	/// <summary>
	/// One outcome of a bonus game (a bag, box, offer, card, wheel slice, pocket, tile or ladder rung):
	/// Value is times the stake for credits (a count for other resources), Weight how often it is drawn.
	/// </summary>
	public class BonusPrize
	{
		public BonusPrize()
		{
			Resource = Engine.Resource.CreditsType;
			Weight = 1;
			Label = string.Empty;
			Graphic = string.Empty;
			Jackpot = string.Empty;
		}

		public double Value { get; set; }

		public double Weight { get; set; }

		/// <summary>The resource the prize pays: Credits, FreeSpin, MoveUp...</summary>
		public string Resource { get; set; }

		/// <summary>What the prize shows; empty to show its value.</summary>
		public string Label { get; set; }

		/// <summary>Art of a card or tile.</summary>
		public string Graphic { get; set; }

		/// <summary>The progressive jackpot it wins (MiniJackpot, MajorJackpot, GrandJackpot); empty for none.</summary>
		public string Jackpot { get; set; }

		/// <summary>A wheel slice that gives another spin.</summary>
		public bool SpinAgain { get; set; }

		public bool IsCredits
		{
			get { return Resource == Engine.Resource.CreditsType && string.IsNullOrEmpty(Jackpot); }
		}
	}
}
