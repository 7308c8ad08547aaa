// Stand-in for AmazonReceipt (Prime31 Amazon in-app purchasing plug-in): a purchase receipt; the store never pays, so none is ever made.
public class AmazonReceipt
{
	public string sku { get; internal set; }
}
