using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Which symbols a machine anticipates: once Count of them have landed, the reels still
	/// spinning slow down for the rest.
	/// </summary>
	public class AnticipationConfig
	{
		public AnticipationConfig()
		{
			Symbols = new List<string>();
			Count = 2;
		}

		public List<string> Symbols { get; set; }
		public int Count { get; set; }
		public string HitSound { get; set; }
	}
}
