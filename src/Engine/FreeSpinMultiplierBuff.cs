/*
 * Adds a single multiplier value to Buff, with no logic of its own.
 */
namespace Engine
{
	public class FreeSpinMultiplierBuff : Buff
	{
		public double Multiplier { get; set; }
	}
}
