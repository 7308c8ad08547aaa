using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// The symbols that mystery symbols turn into, one per reel.
	/// </summary>
	public class MysteryReveal
	{
		public MysteryReveal()
		{
			ActualResults = new List<Symbol>();
		}

		public IList<Symbol> ActualResults { get; set; }
	}
}
