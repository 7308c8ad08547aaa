namespace Engine
{
	/// <summary>
	/// One progressive jackpot of a machine: it grows from StartValue by GrowthPerSecond and is won
	/// somewhere in the network (reset) every ResetMinutes.
	/// </summary>
	public class ProgressiveJackpotConfig
	{
		public string MachineName { get; set; }
		public string JackpotName { get; set; }
		public double StartValue { get; set; }
		public double GrowthPerSecond { get; set; }
		public double ResetMinutes { get; set; }
	}
}
