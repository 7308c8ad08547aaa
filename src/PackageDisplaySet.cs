using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;

public class PackageDisplaySet
{
    public PackageDisplaySet()
    {
        PotentialPackages = new List<DisplayPackage>();
    }

    /// <summary>
    /// The input is copied, so later changes to the caller's sequence do not affect this set.
    /// </summary>
    public PackageDisplaySet(IEnumerable<DisplayPackage> potentialPackages)
    {
        PotentialPackages = new List<DisplayPackage>(potentialPackages);
    }

    public List<DisplayPackage> PotentialPackages { get; private set; }

    /// <summary>
    /// Method for programatically adding display packages
    /// </summary>
    public void AddPackage(DisplayPackage package)
    {
        PotentialPackages.Add(package);
    }

    /// <summary>
    /// Used to generate a list of packages that should be visible to a specific
    /// user
    /// </summary>
    /// <param name="expected">
    /// Specifies how many packages are expected to display on this page.
    /// If -1, no length checking will be performed
    /// </param>
    /// <returns>A list of DisplayPackages in ascending priority</returns>
    public List<DisplayPackage> GetValidPackages(int expected)
    {
        Dictionary<string, DisplayPackage> packages = new Dictionary<string, DisplayPackage>();

        // We could potentially have expired deals with higher priority than
        // the currently active deal. We need to iterate til we find all valid
        // packages and take the highest priority one
        foreach (DisplayPackage package in PotentialPackages)
        {
            // Per name, the valid entry with the largest Priority wins. On equal Priority the
            // entry listed first stays.
            if (!package.IsValid())
                continue;
            else if (!packages.ContainsKey(package.PackageName) || packages[package.PackageName].Priority < package.Priority)
                packages[package.PackageName] = package;
        }

        // There should never be a condition where an insufficient number of
        // packages were defined for a page, because that is a critical error
        if (expected != -1 && packages.Count < expected)
            Debug.LogError("Cannot find enough valid purchase packages for user!");

        List<DisplayPackage> returnPackages = packages.Values.ToList();

        // The sort is ascending, so smaller Priority values come first and are the ones Take
        // keeps.
        returnPackages.Sort((p1, p2) => p1.Priority - p2.Priority);

        // An expected of 0 or below returns every valid package.
        return expected > 0
            ? returnPackages.Take(expected).ToList()
            : returnPackages;
    }
}

/// <summary>
/// An empty Conditions list makes the package always valid.
/// </summary>
public class DisplayPackage
{
    public DisplayPackage(string name, int priority, IEnumerable<Condition> conditions)
    {
        PackageName = name;
        Priority = priority;
        Conditions = new List<Condition>(conditions);
    }

    public string PackageName { get; private set; }

    public int Priority { get; private set; }

    public List<Condition> Conditions { get; private set; }

    public bool IsValid()
    {
        return Condition.AreConditionsValid(Conditions);
    }
}
