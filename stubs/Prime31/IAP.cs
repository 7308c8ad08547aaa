// Stand-in for IAP (Prime31 in-app billing combo plug-in): the store answers every purchase as not paid, unless a test has called PayNextPurchaseForTest.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public static class IAP
{
	private const string NotPaid = "not paid";
	private static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	private static bool payNextPurchase;
	private static int lastOrder;

	/// <summary>Paid purchases not consumed yet.</summary>
	public static List<GooglePurchase> androidPurchasedItems
	{
		get { return new List<GooglePurchase>(owned); }
	}

	/// <summary>Test-only, outside the real plug-in: the next purchase is paid. Nothing in the game or the player may call it.</summary>
	public static void PayNextPurchaseForTest()
	{
		payNextPurchase = true;
	}

	public static void init(string androidPublicKey)
	{
		Debug.Log("IAP: initialized");
	}

	/// <summary>Answers a product for each id asked for.</summary>
	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		var products = (androidSkus ?? iosProductIdentifiers ?? new string[0])
			.Where(id => !string.IsNullOrEmpty(id))
			.Distinct()
			.Select(id => new IAPProduct(id))
			.ToList();
		Debug.Log("IAP: product data for " + products.Count + " products");
		if (completionHandler != null)
		{
			completionHandler(products);
		}
	}

	/// <summary>A paid consumable is consumed at once, as the plug-in does.</summary>
	public static void purchaseConsumableProduct(string productId, Action<bool, string, string> completionHandler)
	{
		Purchase(productId, true, completionHandler);
	}

	/// <summary>A paid non-consumable stays in androidPurchasedItems.</summary>
	public static void purchaseNonconsumableProduct(string productId, Action<bool, string, string> completionHandler)
	{
		Purchase(productId, false, completionHandler);
	}

	/// <summary>Succeeds for a paid, unconsumed product.</summary>
	public static void consumeProduct(string productId, Action<bool, string, string> completionHandler)
	{
		GooglePurchase purchase = owned.FirstOrDefault(p => p.productId == productId);
		if (purchase != null)
		{
			owned.Remove(purchase);
		}
		Debug.Log("IAP: consume " + productId + (purchase != null ? "" : ": not owned"));
		if (completionHandler != null)
		{
			completionHandler(purchase != null, productId, purchase != null ? null : "item not owned");
		}
	}

	private static void Purchase(string productId, bool consumable, Action<bool, string, string> completionHandler)
	{
		bool paid = payNextPurchase;
		payNextPurchase = false;
		Debug.Log("IAP: purchase " + productId + (paid ? ": paid" : ": " + NotPaid));
		if (paid)
		{
			int order = ++lastOrder;
			string purchaseData = JsonConvert.SerializeObject(new Dictionary<string, object>
			{
				{ "orderId", "local-order-" + order.ToString(CultureInfo.InvariantCulture) },
				{ "productId", productId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 },
				{ "purchaseToken", "local-token-" + order.ToString(CultureInfo.InvariantCulture) }
			});
			if (!consumable)
			{
				owned.Add(new GooglePurchase(productId));
			}
			GoogleIABManager.RaisePurchaseCompleteAwaitingVerification(purchaseData, "local-signature");
		}
		if (completionHandler != null)
		{
			completionHandler(paid, productId, paid ? null : NotPaid);
		}
	}
}
