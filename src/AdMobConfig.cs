/// <summary>
/// Holds two placement identifiers that are set once in the constructor and read-only afterwards.
/// </summary>
public class AdMobConfig : AdConfig
{
	public AdMobConfig(string placement, string rewardPlacementId)       
    {
        this.PlacementId = placement;
        this.RewardPlacementId = rewardPlacementId;
    }

    public string PlacementId { get; private set; }
    public string RewardPlacementId { get; private set; }
}
