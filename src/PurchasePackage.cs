using System.Collections.Generic;
using Engine;
using UnityEngine;

public abstract class PurchasePackage
{
    public const string PurchasedFlagPrefix = "purchased_";

    /// <summary>
    /// For example, with APP_PREFIX "abc", "gems_100" becomes "abc_gems_100". The check includes no
    /// underscore, so any id already starting with "abc" is kept as is. A null platformId throws.
    /// </summary>
    protected PurchasePackage(string name, string platformId, float price)
    {
        Name = name;
        //All of the platform ids include the prefix, so automatically do it for the config.
        //This also allows the game to specify if the ID is shared between multiple games
        if (!platformId.StartsWith(PlatformConstants.APP_PREFIX))
            PlatformId = PlatformConstants.APP_PREFIX + "_" + platformId;
        else
            PlatformId = platformId;
        Price = price;
    }

    public string Name { get; set; }

    // Platform ID could either be SKU or Amazon Item ID, depending on the platform we're playing on
    public string PlatformId { get; set; }

    public float Price { get; set; }

    /// <summary>
    /// This is false unless a subclass sets it, in which case Google buys the package as
    /// non-consumable.
    /// </summary>
    public bool Consumable { get; protected set; }

    /// <summary>
    /// List of resources to be granted
    /// </summary>
    public List<Resource> ResourceGrants { get; set; }

    /// <summary>
    /// Purchases are keyed by Name, not PlatformId, matching the flag LogSuccess sets.
    /// </summary>
    public static bool HasPurchased(string packageName)
    {
        return UserManager.Instance.User.HasFlag(PurchasedFlagPrefix + packageName);
    }

    /// <summary>
    /// Actually adds the relevant resources to the user
    /// </summary>
    public abstract void Grant();

    public virtual void LogSuccess(string source)
    {
        UserManager.Instance.User.SetFlag(PurchasedFlagPrefix + Name);
        UserManager.Instance.Save(true);
    }
}
