/*
 * One row of the level table; GameConfig fills it from XML and sorts rows by LevelNum.
 */
namespace Engine
{
	public class Level
	{
		public int LevelNum { get; set; }
		public double RequiredExp { get; set; }
		public double CreditGrant { get; set; }
		public double LowBalanceThreshold0 { get; set; }
		public double WinPointsOnCollect { get; set; }
		public string DialogType { get; set; }
	}
}
