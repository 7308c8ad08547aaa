using System.Collections.Generic;
using System.Linq;
using Assets.Payments;
using Engine;
using UnityEngine;

public class PurchaseManager
{
    /// <summary>
    /// Set of all packages in the game. Packages are referenced by name and PlatformId
    /// just contains the collection of whichever one was first defined
    /// </summary>
    private readonly Dictionary<string, PurchasePackage> Packages;

    /// <summary>
    /// Page configs defined by the server
    /// </summary>
    private readonly Dictionary<string, PackageDisplaySet> PageConfigs;

    public PurchaseManager()
    {
        Packages = new Dictionary<string, PurchasePackage>();
        PageConfigs = new Dictionary<string, PackageDisplaySet>();

        // The platform is fixed to Google here.
        PaymentPlatform = new Assets.Payments.GooglePaymentPlatform();
    }

    private Assets.Payments.PaymentPlatform PaymentPlatform { get; set; }

    public List<T> GetPackagesForPage<T>(string pageName) where T : PurchasePackage
    {
        return GetPackagesForPage<T>(pageName, -1);
    }

    /// <summary>
    /// Names missing from Packages, or whose package is not a T, come back as null entries, in the
    /// same order as GetValidPackages returns them.
    /// </summary>
    public List<T> GetPackagesForPage<T>(string pageName , int expected) where T : PurchasePackage
    {
        if (!PageConfigs.ContainsKey(pageName))
        {
            Debug.LogError("Could not find page in page config!");
            return new List<T>();
        }

        var packages = PageConfigs[pageName].GetValidPackages(expected);
        return
            packages.Select(p => GetPackageByName(p.PackageName) as T).ToList();
    }

    public PurchasePackage GetPackageByName(string name)
    {
        if (Packages.ContainsKey(name))
            return Packages[name];

        return null;
    }

    public void InitPackages(List<PurchasePackage> packages)
    {
        // Load all of the possible packages out of the config
        foreach (PurchasePackage package in packages)
        {
            // The first definition of a name wins. Calling InitPackages again with the same
            // packages logs every name as a duplicate.
            if (Packages.ContainsKey(package.Name))
            {
                Debug.LogError("Duplicate package name: " + package.Name);
            }
            else
            {
                Packages[package.Name] = package;
            }
        }

        // Perform the actual store data request
        PaymentPlatform.InitPackages(Packages.Values.ToList(), Packages.Values.GroupBy(p => p.PlatformId).Select(grp => grp.First().PlatformId).ToArray());
    }

    public void RetryInitPackages(){
        // The store request gets each PlatformId once, since packages may share one, while the
        // platform still receives every package.
        PaymentPlatform.InitPackages(Packages.Values.ToList(), Packages.Values.GroupBy(p => p.PlatformId).Select(grp => grp.First().PlatformId).ToArray());
    }

    public PurchaseAttempt Purchase(PurchasePackage package, string source)
    {
        // package must not be null here. Non-credit packages log "0" credits.
        StatsManager.Instance.LogEvent("buyPageClickPackage", new Dictionary<string, object>{ {"source", source}, {"packageID", package.PlatformId}, {"credits", package is CreditPackage ? (package as CreditPackage).Quantity.ToString() : "0" }, {"price", package.Price.ToString()}, {"playerLevel", UserManager.Instance.User.Level.LevelNum.ToString()}});
        PurchaseAttempt attempt = new PurchaseAttempt() { Package = package, Source = source };

        // The retry only re-sends the product request. The purchase below goes ahead without
        // waiting for it.
        if (!PaymentPlatform.DidInit)
            RetryInitPackages();

        PaymentPlatform.Purchase(attempt);
        return attempt;
    }

    // PACKAGE CONFIGS

    /// <summary>
    /// When gathering packages for the PurchasePage, GetPackagesForPage should be called instead
    /// </summary>
    public void AddPageDisplaySet(string pageName, PackageDisplaySet packageDisplaySet)
    {
        // Replaces any set already stored for the page.
        PageConfigs[pageName] = packageDisplaySet;
    }
}
