/*
 * A level paired with progress toward the next one, clamped to 0..1.
 */
namespace Engine
{
	public class LevelWithPercentage
	{
		public Level Level { get; set; }
		public float Percent { get; set; }
	}
}
