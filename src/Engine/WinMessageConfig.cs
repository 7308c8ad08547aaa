using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// Messages shown for a win of Minimum to Maximum times the bet.
	/// </summary>
	public class WinMessageConfig
	{
		public WinMessageConfig()
		{
			Messages = new List<string>();
		}

		public double Minimum { get; set; }
		public double Maximum { get; set; }
		public List<string> Messages { get; set; }
	}
}
