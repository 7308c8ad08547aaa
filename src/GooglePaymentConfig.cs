/// <summary>
/// Payment settings holding one store key, fixed at construction.
/// </summary>
public class GooglePaymentConfig : PaymentConfig
{
	public GooglePaymentConfig(string storeKey)
	{
		StoreKey = storeKey;
	}

    public string StoreKey { get; private set; }
}
