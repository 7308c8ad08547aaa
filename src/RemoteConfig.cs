/*
 * Loads the game's JSON configuration from the web, from a saved copy or from the copy bundled in
 * Resources, and pushes its contents into global managers. LoadFromDisk prefers the saved copy
 * only when its FileVersion is higher. LoadFromWeb saves each successful download to that same
 * path before applying it. Every source ends in PopulateConfigData, which fills
 * ExperimentOverrides, the purchase manager, SaleManager, GameEventManager and ChallengeManager,
 * then records the version and sets Loaded.
 */
using System.IO;
using MiniJSON;
using Engine;
using System.Collections.Generic;
using System;
using UnityEngine;


public class RemoteConfig
{
    public const string CONFIG_NAME = "Config.txt";
    /// <summary>
    /// Starts at -2 so callers can tell "nothing applied yet" apart from an applied config that
    /// lacks FileVersion, which records -1.
    /// </summary>
    protected static int lastLoadedVersion = -2;
    public static int LastLoadedVersion
    {
        get
        {
            return lastLoadedVersion;
        }
    }

    /// <summary>
    /// Set to "Web", "Disk" or "App" after the matching source has been applied, and null until
    /// then.
    /// </summary>
    public static string CONFIG_LOADED_FROM;
    public bool Loaded = false;
    /// <summary>
    /// Checked only after the download finishes; when set, the response is neither saved nor
    /// applied, but the request still runs to completion.
    /// </summary>
    public bool CancelWebLoad = false;

    /// <summary>
    /// Each PopulateConfigData call appends to this list without clearing it, so applying a config
    /// twice adds its experiments twice.
    /// </summary>
    public List<Experiment> ExperimentOverrides = new List<Experiment>();

    public System.Collections.IEnumerator LoadFromWeb()
    {
        using(WWW remoteFile = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + CONFIG_NAME))
        {
            yield return remoteFile;

            if (!CancelWebLoad)
            {
                Dictionary<string, object> onWebConfigObject = LoadDeserializedConfigObjectFromWeb(remoteFile);

                if (onWebConfigObject != null)
                {
                    PopulateConfigData(onWebConfigObject);
                    CONFIG_LOADED_FROM = "Web";
                }
            }
        }
    }

    /// <summary>
    /// The bundled Resources copy is always loaded, because its version is the baseline for the
    /// comparison.
    /// </summary>
    public void LoadFromDisk()
    {
        Dictionary<string, object> onAppConfigObject = LoadDeserializedConfigObjectFromApp();
        Dictionary<string, object> onDiskConfigObject = LoadDeserializedConfigObjectFromDisk();

        // The saved copy wins only when strictly newer, and a missing FileVersion counts as -1.
        // Disk 12 against app 12 gives "App"; disk 13 against app 12 gives "Disk".
        if (onDiskConfigObject != null && IsNewerVersionThan(onDiskConfigObject, onAppConfigObject))
        {
            PopulateConfigData(onDiskConfigObject);
            CONFIG_LOADED_FROM = "Disk";
        }
        else 
        { 
            PopulateConfigData(onAppConfigObject);
            CONFIG_LOADED_FROM = "App";
        }
    }

    public bool IsNewerVersionThan(Dictionary<string, object> left, Dictionary<string, object> right)
    {
        int leftVersion = GetVersionFromObject(left);
        int rightVersion = GetVersionFromObject(right);

        return leftVersion > rightVersion;
    }

    /// <summary>
    /// Returns null on any request error; otherwise returns the parsed dictionary, which is null
    /// when the text is not a JSON object.
    /// </summary>
    public Dictionary<string, object> LoadDeserializedConfigObjectFromWeb(WWW remoteFile)
    {
        // Attempt to fetch the config from the web
        if (string.IsNullOrEmpty(remoteFile.error))
        {
            Dictionary<string, object> webConfigObject = Json.Deserialize(remoteFile.text) as Dictionary<string, object>;

            // The bytes are saved whenever the request succeeded, before PopulateConfigData runs,
            // so a later LoadFromDisk can choose this copy if its FileVersion beats the bundled
            // one.
            File.WriteAllBytes(Application.persistentDataPath + "/" + CONFIG_NAME, remoteFile.bytes);
            return webConfigObject;
        }

        return null;
    }

    /// <summary>
    /// Resources.Load takes a path without an extension, so CONFIG_NAME is cut at its first dot:
    /// "Config.txt" becomes "Config".
    /// </summary>
    public Dictionary<string, object> LoadDeserializedConfigObjectFromApp()
    {
        // Always check app version
        TextAsset configTextAsset = Resources.Load(CONFIG_NAME.Substring(0, CONFIG_NAME.IndexOf("."))) as TextAsset;
        Dictionary<string, object> appConfigObject = Json.Deserialize(configTextAsset.text) as Dictionary<string, object>;

        return appConfigObject;
    }

    public Dictionary<string, object> LoadDeserializedConfigObjectFromDisk()
    {
        string fullPath = Application.persistentDataPath + "/" + CONFIG_NAME;

        if (File.Exists(fullPath))
        {
            string fileText = File.ReadAllText(fullPath);
            Dictionary<string, object> onDiskConfigObject = Json.Deserialize(fileText) as Dictionary<string, object>;
            
            return onDiskConfigObject;
        }
        
        return null;
    }

    /// <summary>
    /// Convert.ToInt32 accepts the numeric types the JSON parser yields and rounds fractions, so a
    /// FileVersion of 12.6 reads as 13.
    /// </summary>
    public int GetVersionFromObject(Dictionary<string, object> configObject)
    {
        if (configObject.ContainsKey("FileVersion"))
        {
            return Convert.ToInt32(configObject["FileVersion"]);
          
        }
        else
        {
        
            return -1;
        }
    }
    
    /// <summary>
    /// Runs the parsers in a fixed order and sets lastLoadedVersion and Loaded last. A parser that
    /// throws leaves both unchanged, while the managers keep whatever was added before the throw.
    /// </summary>
    public void PopulateConfigData(Dictionary<string, object> configObject)
    {
        ParseExperiments(configObject);
        ParsePurchaseConfig(configObject);
        
        if(configObject.ContainsKey("Events"))
        {
            ParseGameEvents(configObject);
        }

        if (configObject.ContainsKey("Challenges"))
        {
            ParseChallenges(configObject);
        }

        lastLoadedVersion = GetVersionFromObject(configObject);
        Loaded = true;
    }

    /// <summary>
    /// The Android-specific list takes precedence over the generic one. With neither key the list
    /// is empty, and a value that is not a list becomes null and is skipped.
    /// </summary>
    private void ParseExperiments(Dictionary<string, object> configObject)
    {
        List<object> experiments;
        
        if(configObject.ContainsKey("ExperimentsAndroid"))
        {
            experiments = configObject["ExperimentsAndroid"] as List<object>;
        }
        else if(configObject.ContainsKey("Experiments"))
        {
            experiments = configObject["Experiments"] as List<object>;
        }
        else
        {
            experiments = new List<object>();
        }

        if (experiments != null)
        {
            foreach (var experimentObject in experiments)
            {
                Experiment experiment = new Experiment();
                var experimentDict = experimentObject as Dictionary<string, object>;

                // Entries that are not JSON objects are skipped. Name, Type and Value are read
                // with the indexer, so an entry missing any of them throws.
                if (experimentDict == null)
                {
                    continue;
                }

                // Salt defaults to the experiment's Name and is replaced only when a Salt key is
                // present.
                string salt = experimentDict["Name"] as string;

                if (experimentDict.ContainsKey("Salt"))
                {
                    salt = experimentDict["Salt"] as string;
                }

                experiment.Name = experimentDict["Name"] as string;
                experiment.Salt = salt;
                experiment.Type = experimentDict["Type"] as string;
                experiment.Value = Convert.ToInt32(experimentDict["Value"]);

                ExperimentOverrides.Add(experiment);
            }
        }
    }

    void ParsePurchaseConfig(Dictionary<string, object> configObject)
    {
        // Without PurchaseConfig nothing below runs, so no packages, display pages, sales or
        // special offers are registered.
        if (!configObject.ContainsKey("PurchaseConfig"))
        {
            Debug.LogError("No purchase conig found.");
            return;
        }

        // Packages, MainPage, OutOfCreditsPage, SalePage, Sales, SpecialOffers and the two credit
        // factors are read with the indexer, so each must be present.
        Dictionary<string, object> purchaseConfig = configObject["PurchaseConfig"] as Dictionary<string, object>;

        ParsePackages(purchaseConfig);
        ParseDisplaySet(purchaseConfig, "MainPage");
        ParseDisplaySet(purchaseConfig, "OutOfCreditsPage");
        ParseDisplaySet(purchaseConfig, "SalePage");
        ParseSales(purchaseConfig);
        ParseSpecialOffers(purchaseConfig);
    }

    /// <summary>
    /// Name, PercentExtraCredits, Duration and CoolDown are required. Priority defaults to 0,
    /// LobbyDialogCoolDown to 0.5, TitleGraphic to "sale_text", Conditions to empty and
    /// SkipToBuyPage to false.
    /// </summary>
    static void ParseSales(Dictionary<string, object> purchaseConfig)
    {
        List<object> sales = purchaseConfig["Sales"] as List<object>;

        foreach (var saleObject in sales)
        {
            var saleDict = saleObject as Dictionary<string, object>;

            string name = saleDict["Name"] as string;
            int priority = saleDict.ContainsKey("Priority") ? Convert.ToInt32(saleDict["Priority"]) : 0;
            float percentExtraCredits = Convert.ToSingle(saleDict["PercentExtraCredits"]);
            double durationMinutes = Convert.ToDouble(saleDict["Duration"]);
            // The whole part becomes the TimeSpan's first field, and the fraction is split into
            // the next two fields in sixtieths. Duration 1.5 gives TimeSpan(1, 30, 0), one hour
            // thirty minutes, and 0.25 gives TimeSpan(0, 15, 0).
            int hours = (int)durationMinutes;
            double secondsRemainder = (durationMinutes - hours) * 60.0;
            double millisecondsRemainder = (secondsRemainder - (int)secondsRemainder) * 60.0;

            double coolDownMinutes = Convert.ToDouble(saleDict["CoolDown"]);
            int coolDownHours = (int)coolDownMinutes;
            double coolDownSecondsRemainder = (coolDownMinutes - coolDownHours) * 60.0;
            double coolDownMillisecondsRemainder = (coolDownSecondsRemainder - (int)coolDownSecondsRemainder) * 60.0;

            double lobbyDialogCoolDownMinutes = saleDict.ContainsKey("LobbyDialogCoolDown") ? Convert.ToDouble(saleDict["LobbyDialogCoolDown"]) : 0.5;

            // decompose
            int lobbyDialogHours = (int)lobbyDialogCoolDownMinutes;
            double lobbyDialogSecondsRemainder = (lobbyDialogCoolDownMinutes - lobbyDialogHours) * 60.0;
            double lobbyDialogMillisecondsRemainder = (lobbyDialogSecondsRemainder - (int)lobbyDialogSecondsRemainder) * 60.0;

            string titleGraphic = saleDict.ContainsKey("TitleGraphic") ? saleDict["TitleGraphic"] as string : "sale_text";

            List<Condition> conditions = saleDict.ContainsKey("Conditions") ? Condition.ParseConditions(saleDict["Conditions"] as List<object>) : new List<Condition>();

            // A value that is not a JSON boolean yields false rather than throwing.
            bool skipToBuyPage = saleDict.ContainsKey("SkipToBuyPage") ? (saleDict["SkipToBuyPage"] as bool? ?? false) : false;

            SaleManager.Instance.AddSale(new Sale(name, titleGraphic, priority, percentExtraCredits, conditions, 
                new TimeSpan(hours, (int)secondsRemainder, (int)millisecondsRemainder), new TimeSpan(coolDownHours, (int)coolDownSecondsRemainder, (int)coolDownMillisecondsRemainder), 
                new TimeSpan(lobbyDialogHours, (int)lobbyDialogSecondsRemainder, (int)lobbyDialogMillisecondsRemainder), skipToBuyPage));
        }
    }

    private void ParseSpecialOffers(Dictionary<string, object> purchaseConfig)
    {
        List<object> specialOffers = purchaseConfig["SpecialOffers"] as List<object>;

        ParseDisplaySet(purchaseConfig, "SpecialOffers");
    }

    /// <summary>
    /// Name, ImageURL, FontColor, ComingSoon, StartNotifTitle and StartNotifSubtitle are read with
    /// the indexer, so each event needs them. Conditions and Modifiers default to empty lists.
    /// </summary>
    private void ParseGameEvents(Dictionary<string, object> gameConfig)
    {
        List<object> gameEvents = gameConfig["Events"] as List<object>;

        foreach (var eventObject in gameEvents)
        {
            Dictionary<string, object> eventDict = eventObject as Dictionary<string, object>;

            string name = eventDict["Name"] as string;
            string imageURL = eventDict["ImageURL"] as string;

            string colorHex = eventDict["FontColor"] as string;
            // The fallback is white and opaque: uint.MaxValue sets all four channels to 1 when the
            // hex string fails to parse.
            UInt32 colorInt = uint.MaxValue;
            try
            {
                colorInt = Convert.ToUInt32(colorHex, 16);
            }
            catch {}

            // The value is read as RRGGBBAA, one byte per channel divided by 255. "FF000080" gives
            // red 1 and alpha 128/255, about 0.5. A six-digit "FF0000" parses as 0x00FF0000,
            // giving green with alpha 0, so eight digits are needed.
            Color fontColor = new Color(((colorInt >> 24) & 0xff) / 255.0f, ((colorInt >> 16) & 0xff) / 255.0f, ((colorInt >> 8) & 0xff) / 255.0f, (colorInt & 0xff) / 255.0f);

            string comingSoon = eventDict["ComingSoon"] as string;

            string startNotifTitle = eventDict["StartNotifTitle"] as string;
            string startNotifSubtitle = eventDict["StartNotifSubtitle"] as string;

            List<Condition> conditions = eventDict.ContainsKey("Conditions") ? Condition.ParseConditions(eventDict["Conditions"] as List<object>) : new List<Condition>();

            List<Modifier> modifiers = eventDict.ContainsKey("Modifiers") ? Modifier.ParseModifiers(eventDict["Modifiers"] as List<object>) : new List<Modifier>();

            GameEventManager.Instance.Events.Add(new GameEvent(name, imageURL, fontColor, comingSoon, startNotifTitle, startNotifSubtitle, conditions, modifiers));
        }
    }

    private void ParseChallenges(Dictionary<string, object> gameConfig)
    {
        List<object> challenges = gameConfig["Challenges"] as List<object>;

        ChallengeManager.Instance.Challenges.AddRange(Challenge.ParseChallenges(challenges));
    }

    /// <summary>
    /// Sets the static CreditPackage factors first. It then builds every recognised package and
    /// hands the whole list to the purchase manager in one InitPackages call.
    /// </summary>
    private void ParsePackages(Dictionary<string, object> purchaseConfig)
    {
        CreditPackage.BaseCreditsPerDollar = Convert.ToSingle(purchaseConfig["BaseCreditsPerDollar"]);
        CreditPackage.RoundCreditsFactor = Convert.ToSingle(purchaseConfig["RoundCreditsFactor"]);

        List<PurchasePackage> allPackages = new List<PurchasePackage>();

        List<object> packages = purchaseConfig["Packages"] as List<object>;

        foreach (var packageObject in packages)
        {
            var packageDict = packageObject as Dictionary<string, object>;

            string type = packageDict["Type"] as string;
            string packageName = packageDict["Name"] as string;
            string platformID = packageDict["PlatformId"] as string;
            int price = Convert.ToInt32(packageDict["Price"]);
            float baseScaleFactor = packageDict.ContainsKey("BaseScaleFactor") ? Convert.ToSingle(packageDict["BaseScaleFactor"]) : 0.0f;

            // Stays null when the key is absent, unlike an empty ResourceGrant array, which gives
            // an empty list.
            List<Resource> resourceGrants = null; 
            
            if(packageDict.ContainsKey("ResourceGrant"))
            {
                resourceGrants = new List<Resource>();
                var resourceObjects = packageDict["ResourceGrant"] as List<object>;

                foreach (var resourceObject in resourceObjects)
                {
                    var resourceDict = resourceObject as Dictionary<string, object>;

                    Resource resource = new Resource();
                    resource.Name = resourceDict["Name"] as string;
                    // Count is converted to a whole number before it is stored as a double, so 2.5
                    // becomes 2 under Convert.ToInt64's round-half-to-even.
                    resource.Count = (double)Convert.ToInt64(resourceDict["Count"]);

                    resourceGrants.Add(resource);
                }
            }

            bool onSale = false;

            switch(type.ToLower())
            {
                case "credit":
                    onSale = false;
                    break;
                case "sale":
                    onSale = true;
                    break;
                default:
                    Debug.LogError("Unrecognized purchase package type: " + type);
                    // Inside the switch, continue moves on to the next package, so an unknown type
                    // is logged and left out of the list.
                    continue;
            }

            var newPackage = new CreditPackage(packageName, platformID, price, baseScaleFactor, onSale); 
            newPackage.ResourceGrants = resourceGrants;
            allPackages.Add(newPackage);
        }

        PlatformConstants.PurchaseManager.InitPackages(allPackages);
    }

    /// <summary>
    /// Each entry needs a Name; Priority defaults to 0 and Conditions to an empty list. The page is
    /// registered under pageName even when its list is empty.
    /// </summary>
    private void ParseDisplaySet(Dictionary<string, object> purchaseConfig, string pageName)
    {
        List<object> packages = purchaseConfig[pageName] as List<object>;

        var packageList = new List<DisplayPackage>();

        foreach (var packageObject in packages)
        {
            var packageDict = packageObject as Dictionary<string, object>;

            string packageName = packageDict["Name"] as string;
            int priority = packageDict.ContainsKey("Priority") ? Convert.ToInt32(packageDict["Priority"]) : 0;
            var conditions = packageDict.ContainsKey("Conditions") ? Condition.ParseConditions(packageDict["Conditions"] as List<object>) : new List<Condition>();

            packageList.Add(new DisplayPackage(packageName, priority, conditions));
        }

        PlatformConstants.PurchaseManager.AddPageDisplaySet(pageName, new PackageDisplaySet(packageList));
    }
}
