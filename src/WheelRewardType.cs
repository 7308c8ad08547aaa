/// <summary>
/// Wheel reward kinds: credit or experience sizes, a bonus game, an extra spin.
/// </summary>
public enum WheelRewardType
{
	SmallCreditReward,
	HugeCreditReward,
	VeryLargeCreditReward,
	JumboCreditReward,
	BonusGame,
	HugeExpReward,
	JumboExpReward,
	PlusOneSpin
}
