/*
 * Plain data pairing a machine name with a minimum bet.
 */
namespace Engine
{
	public class ProgressiveConfig
	{
		public string MachineName { get; set; }
		public double MinBet { get; set; }
	}
}
