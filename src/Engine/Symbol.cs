namespace Engine
{
	/// <summary>
	/// A symbol of a machine, as its config defines it.
	/// </summary>
	public class Symbol
	{
		public const string StandardType = "Standard";
		public const string WildType = "Wild";
		public const string HiddenWildType = "HiddenWild";

		public Symbol()
		{
			Type = StandardType;
			ArtAsset = string.Empty;
			HitSound = string.Empty;
			MatchAnimationType = string.Empty;
			MatchAnimation = string.Empty;
			AnticipationAnimation = string.Empty;
			RespinAnimation = string.Empty;
		}

		public string Name { get; set; }

		/// <summary>"Standard", "Wild", "HiddenWild", "SuperStack", "Exp", "Freespin", "BonusRound" or "Blank".</summary>
		public string Type { get; set; }

		/// <summary>Part of a symbol that spans several stops of the reel.</summary>
		public bool ConnectedSymbol { get; set; }

		public string ArtAsset { get; set; }
		public string HitSound { get; set; }

		/// <summary>"reel" animates the whole reel the symbol is on.</summary>
		public string MatchAnimationType { get; set; }

		public string MatchAnimation { get; set; }
		public string AnticipationAnimation { get; set; }
		public string RespinAnimation { get; set; }

		/// <summary>Whether the symbol stands in for others on a line.</summary>
		public bool IsWild
		{
			get { return Type == WildType || Type == HiddenWildType; }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
