/// <summary>
/// Immutable set of one app token and three event tokens, for session start, purchase and first
/// purchase.
/// </summary>
public class AdjustConfig : MetricConfig
{
    /// <summary>
    /// The session-start token comes second here, before the purchase token, so callers must keep
    /// that order.
    /// </summary>
    public AdjustConfig(string token, string sessionStartToken, string purchaseToken, string firstPurchaseToken)
    {
        Token = token;
        PurchaseToken = purchaseToken;
        SessionStartToken = sessionStartToken;
        FirstPurchaseToken = firstPurchaseToken;
    }

    public string Token { get; private set; }
    public string PurchaseToken { get; private set; }
    public string FirstPurchaseToken { get; private set; }
    public string SessionStartToken { get; private set; }
}
