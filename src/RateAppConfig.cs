/// <summary>
/// Holds a rating URL fixed at construction, plus two settable credit incentive amounts.
/// </summary>
public class RateAppConfig
{
	public RateAppConfig(string url)
	{
		Url = url;
	}
	
	public string Url { get; private set; }
	
	public double CreditIncentive { get; set; }
	
	public double CreditReviewIncentive { get; set; }
}
