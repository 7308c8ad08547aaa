// Stand-in for GoogleIABManager (Prime31 Google in-app billing plug-in): the events the store raises; a paid purchase raises purchaseCompleteAwaitingVerificationEvent.
using System;

public static class GoogleIABManager
{
	/// <summary>(purchase data JSON, signature).</summary>
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;

	internal static void RaisePurchaseCompleteAwaitingVerification(string purchaseData, string signature)
	{
		var handler = purchaseCompleteAwaitingVerificationEvent;
		if (handler != null)
		{
			handler(purchaseData, signature);
		}
	}
}
