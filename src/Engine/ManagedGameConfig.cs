/*
 * Plain settings holder whose constructor presets DailyBonusType to "CollectCoin" and
 * NPSSurveyReward to -1; every other property keeps its type default until set.
 */
namespace Engine
{
	public class ManagedGameConfig
	{
		public ManagedGameConfig()
		{
			DailyBonusType = "CollectCoin";
			NPSSurveyReward = -1;
		}

		public int ConfigVersion { get; set; }
		public bool ShowDiamondTooltip { get; set; }
		public string DailyBonusType { get; set; }
		public double NPSSurveyReward { get; set; }
		public string MachineUIType { get; set; }
		public int ManagedUpperBandDailyBumpTime { get; set; }
		public double ManagedUpperBandDailyBump { get; set; }
		public double ManagedGraceDays { get; set; }
	}
}
