/*
 * Config record holding an integer level and a points amount, with no logic of its own.
 */
namespace Engine
{
	public class VIPPointsConfig
	{
		public int Level { get; set; }
		public double Points { get; set; }
	}
}
