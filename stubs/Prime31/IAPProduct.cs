// Stand-in for IAPProduct (Prime31 in-app billing combo plug-in): a product the store offers.
public class IAPProduct
{
	internal IAPProduct(string productId)
	{
		this.productId = productId;
	}

	public string productId { get; private set; }
}
