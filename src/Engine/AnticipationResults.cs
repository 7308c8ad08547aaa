using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// How a spin's reels stop: the reels that spin on in anticipation of a feature, the trigger symbols
	/// that landed (x reel, y row) and the sound they land with.
	/// </summary>
	public class AnticipationResults
	{
		public AnticipationResults()
		{
			Reels = new List<int>();
			Symbols = new List<Vector2>();
			SuperSymbols = new List<SuperSymbolAnticipation>();
		}

		public List<int> Reels { get; set; }
		public List<Vector2> Symbols { get; set; }
		public List<SuperSymbolAnticipation> SuperSymbols { get; set; }

		/// <summary>Landing sound of the anticipated reels; null keeps each symbol's own.</summary>
		public string HitSound { get; set; }
	}
}
