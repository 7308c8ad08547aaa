/*
 * Passes when the user's purchased flag for PackageName matches Purchased, so Purchased false
 * targets users who have not bought that package yet.
 */
using UnityEngine;

public class HasPurchasedCondition : Condition
{
    public HasPurchasedCondition(string packageName, bool purchased)
    {
        PackageName = packageName;
        Purchased = purchased;
    }

    public string PackageName { get; private set; }

    public bool Purchased { get; private set; }

    public override bool IsValid()
    {
        return Purchased == PurchasePackage.HasPurchased(PackageName);
    }

    public const string ConfigKey = "HasPurchased";
}
