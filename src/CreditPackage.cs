using UnityEngine;
using System.Collections.Generic;

public class CreditPackage : PurchasePackage
{
	public CreditPackage(string name, string platformId, float price, float baseScaleFactor, bool isSale) : base(name, platformId, price)
	{
		this.Consumable = true;
		this.BaseScaleFactor = baseScaleFactor;
		this.IsSale = isSale;
	}

	//Override BaseCreditsPerDollar if a different amount of Credits should be given per purchase
	public static float BaseCreditsPerDollar = 100f;
	public static float RoundCreditsFactor = 1f;
	
	public virtual int Quantity 
	{
		get
		{
			// Price is in cents: 499 at BaseScaleFactor 0.2 gives 100*4.99*1.2 = 598.8 credits
			// before rounding.
			float quantity = BaseCreditsPerDollar*(Price/100f)*(1+BaseScaleFactor);
			
			//Increase Quantity by the sale discount if this is a Sale package and the Sale is still active 
			if (IsSale && SaleManager.Instance.ActiveSale != null)
			{
				// With a 0.25 discount, 598.8 becomes 748.5.
				quantity *= (1+SaleManager.Instance.ActiveSale.PercentageDiscount);
			}

            //round Credit value to reduce variance on the cashier screen
            quantity = RoundCredits(quantity);
		    return (int) quantity;
	    }
	}
	
	//The more credits someone buys the better the value per dollar 
	//will be defined as x in ((x*price)/100)(1+(x))
	public float BaseScaleFactor { get; protected set; }
	
	public bool IsSale { get; protected set; }

    //Used for Sales - this is a displayed strikethrough value
    //This value will be 0 for packages that are not on Sale
	public float DisplayHighCost
	{
		get
		{
			if (IsSale && SaleManager.Instance.ActiveSale != null)
			{
                // With Price 499 and discount 0.25: round(6.2375) = 6, minus .01, times 100 gives
                // 599.
                return ((Mathf.Round(Price/100f*(1+SaleManager.Instance.ActiveSale.PercentageDiscount))-.01f)*100);
			}
			return 0f;
		}
	}

    /// <summary>
    /// Above 5*factor, rounds to the nearest multiple of the factor; with factor 10, 748.5 becomes
    /// 750. Smaller values round to a whole credit.
    /// </summary>
    public static float RoundCredits(float val)
    {
        if (val > 5 * RoundCreditsFactor)
            return Mathf.Round(val/RoundCreditsFactor)*RoundCreditsFactor;

        return Mathf.Round(val);
    }

	public override void Grant()
	{
		if (ResourceGrants != null)
		{
			UserManager.Instance.User.UpdateResources(ResourceGrants);
		}
		// Quantity is recomputed here, so whether a sale is active at grant time decides the
		// credits. Save(true) runs after credits and spend are both updated.
		UserManager.Instance.User.Credits += Quantity; 
		UserManager.Instance.User.GetResource("TotalSpend").Count += Price;
	    UserManager.Instance.Save(true);


	}

	public override void LogSuccess(string source)
	{
		base.LogSuccess(source);
		
		StatsManager.Instance.TrackPurchase(Quantity, Price, source);

		Dictionary<string, object> properties = 
			new Dictionary<string, object>() 
			{
				{"packageID", PlatformId},
				{"credits", Quantity.ToString()},
				{"price", Price.ToString()},
				{"source", source},
				{"playerLevel", UserManager.Instance.User.Level.LevelNum.ToString()}
			};

		StatsManager.Instance.LogEvent("buyPagePurchaseSuccess", properties);

		StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "purchase", Quantity);
	}
	
}
