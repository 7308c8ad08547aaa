// Stand-in for GooglePurchase (Prime31 Google in-app billing plug-in): a paid, unconsumed purchase.
public class GooglePurchase
{
	internal GooglePurchase(string productId)
	{
		this.productId = productId;
	}

	public string productId { get; private set; }
}
