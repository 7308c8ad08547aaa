using System.Collections.Generic;

namespace Engine
{
	/// <summary>
	/// A prepared result of a managed machine: the reel stops and how often it is drawn.
	/// </summary>
	public class MachineResult
	{
		public MachineResult()
		{
			Stops = new List<int>();
			Weight = 1;
		}

		public List<int> Stops { get; set; }
		public double Weight { get; set; }
	}
}
