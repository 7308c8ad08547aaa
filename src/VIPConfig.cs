/*
 * Turns credit packages into VIP packages for one tier. VIPConfig clamps the tier index and
 * delegates to VIPTier. VIPTier copies each package, adds VIP points and applies the tier's credit
 * bonus, which is dropped during an active sale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VIPConfig
{
	public VIPTier[] Tiers { get; set; }

	public int PointsEarnedPerDollar { get; set; }

	public float GrandFatherCreditsPerDollar { get; set; }

	public int GetPointsEarned(float price)
	{
		// Price/100 is rounded before multiplying, so 499 becomes 5 and at 10 points per dollar
		// earns 50. Math.Round sends halves to even, so 250 gives 2.
		return PointsEarnedPerDollar * (int)Math.Round(price / 100f);
	}

	public List<VIPPackage> GetPackages(int tierIndex, IList<CreditPackage> purchasePackages)
	{
		// Out-of-range indexes clamp to the first or last tier, but an empty Tiers array still
		// throws.
		if (tierIndex < 0)
		{
			tierIndex = 0;
		}
		else if (tierIndex >= Tiers.Length)
		{
			tierIndex = Tiers.Length - 1;
		}

		return Tiers[tierIndex].GetPackages(purchasePackages, PointsEarnedPerDollar);
	}

	public VIPPackage GetPackage(int tierIndex, CreditPackage creditPackage)
	{
		if (tierIndex < 0)
		{
			tierIndex = 0;
		}
		else if (tierIndex >= Tiers.Length)
		{
			tierIndex = Tiers.Length - 1;
		}

		return Tiers[tierIndex].GetPackage(creditPackage, PointsEarnedPerDollar);
	}
}

public class VIPTier
{
	public string Name { get; set; }

	public float CreditBonusPercent { get; set; }

	public float DailyBonusPercent { get; set; }

	public int PointRequirement { get; set; }

	public List<VIPPackage> GetPackages(IList<CreditPackage> purchasePackages, int pointsPerDollar)
	{
		var vipPackages = new List<VIPPackage>();

		for (int i = 0; i < purchasePackages.Count; i++)
		{
			vipPackages.Add(GetPackage(purchasePackages[i], pointsPerDollar));
		}

		return vipPackages;
	}

	public VIPPackage GetPackage(CreditPackage creditPackage, int pointsPerDollar)
	{
		int pointsEarned = (int)Math.Round(creditPackage.Price / 100f) * pointsPerDollar;

		// BaseCredits captures the source package's Quantity at this moment, including any sale
		// boost active now.
		return new VIPPackage(creditPackage, pointsEarned, CreditBonusPercent)
		{
			BaseCredits = creditPackage.Quantity
		};
	}
}

public class VIPPackage : CreditPackage
{
	public VIPPackage(CreditPackage package, int vipPoints, float bonusPercent) : base(package.Name, package.PlatformId, package.Price, package.BaseScaleFactor, package.IsSale)
	{
		PointsEarned = vipPoints;
		BonusPercent = bonusPercent;
		ResourceGrants = package.ResourceGrants;
	}

	public int PointsEarned { get; private set; }

	public float BonusPercent { get; private set; }

	public int BaseCredits { get; set; }

	public override int Quantity
	{
		get
		{
			float quantity;

			// For a sale package during an active sale the VIP bonus is skipped. BaseCredits 1000
			// with a 0.2 bonus gives 1200 normally and 1000 during the sale.
			if (IsSale && SaleManager.Instance.ActiveSale != null)
			{
				quantity = BaseCredits;
			}
			else
			{
				quantity = BaseCredits	* (1 + BonusPercent);
			}

			return (int) RoundCredits(quantity);
		}
	}

	public override void Grant()
	{
		// Points are added before base.Grant, which saves the user, so they are included in that
		// save.
		VIPUserEx.AddVIPPoints(UserManager.Instance.User, PointsEarned, "purchase");
		base.Grant();
	}
}
