/*
 * Static helpers for edit distance, loose number conversion, credit formatting, date and time zone
 * conversion, platform and ad config checks. A coroutine refreshes the remote bundle
 * configuration. It downloads and parses the bundle file, applies experiment variants and fetches
 * lobby card textures that the local sprite collection lacks. It caches those textures in memory
 * and on disk, and only then promotes the new config to the user and to disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Engine;
using UnityEngine;

internal class Util
{
	public enum DecimalFormat
	{
		NoDecimals,
		OptionalDecimals,
		NoDecimalsOverMillion,
		ShowDecimals
	}

	private static Dictionary<string, int> ags = null;

	/// <summary>
	/// Shared number format: comma group separator and zero decimal digits.
	/// </summary>
	public static NumberFormatInfo NFI = new NumberFormatInfo
	{
		NumberGroupSeparator = ",",
		NumberDecimalDigits = 0
	};

	/// <summary>
	/// Downloaded lobby card textures keyed by bundle name. The download coroutine fills it and
	/// checks it so it can skip cards already fetched.
	/// </summary>
	public static Dictionary<string, Texture2D> RemoteLobbyCardMap = new Dictionary<string, Texture2D>();

	public Util()
	{
	}

	/// <summary>
	/// Dynamic-programming edit distance, where distance[k,l] is the cost of turning the first k
	/// characters of a into the first l of b; kitten and sitting give 3. If either string is null
	/// or empty, the result is the other string's length, with null counted as zero.
	/// </summary>
	public static int CalcLevenshteinDistance(string a, string b)
	{
		if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
		{
			return (a ?? "").Length + (b ?? "").Length;
		}
		int lengthA = a.Length;
		int lengthB = b.Length;
		int[,] distance = new int[lengthA + 1, lengthB + 1];
		for (int i = 0; i <= lengthA; i++)
		{
			distance[i, 0] = i;
		}
		for (int j = 0; j <= lengthB; j++)
		{
			distance[0, j] = j;
		}
		for (int k = 1; k <= lengthA; k++)
		{
			for (int l = 1; l <= lengthB; l++)
			{
				int cost = ((b[l - 1] != a[k - 1]) ? 1 : 0);
				// Takes the cheapest of a deletion, an insertion or a substitution, and
				// substitution is free when the characters match.
				distance[k, l] = Math.Min(Math.Min(distance[k - 1, l] + 1, distance[k, l - 1] + 1), distance[k - 1, l - 1] + cost);
			}
		}
		return distance[lengthA, lengthB];
	}

	/// <summary>
	/// Accepts only a boxed long, double or float. Any other type, including int, throws, and a
	/// null argument throws on GetType.
	/// </summary>
	public static float FloatFromObject(object obj)
	{
		if (obj.GetType() == typeof(long))
		{
			return (float)(long)obj;
		}
		if (obj.GetType() == typeof(double))
		{
			return (float)(double)obj;
		}
		if (obj.GetType() == typeof(float))
		{
			return (float)obj;
		}
		throw new Exception(string.Concat(new object[]
		{
			"Invalid type for FloatFromObject: ",
			obj.GetType()
		}));
	}

	/// <summary>
	/// Null yields 0, a boxed long is cast down to int, and any type other than long or int throws.
	/// </summary>
	public static int IntFromObject(object obj)
	{
		if (obj == null)
		{
			return 0;
		}
		if (obj.GetType() == typeof(long))
		{
			return (int)(long)obj;
		}
		if (obj.GetType() == typeof(int))
		{
			return (int)obj;
		}
		throw new Exception(string.Concat(new object[]
		{
			"Invalid type for IntFromObject: ",
			obj.GetType()
		}));
	}

	/// <summary>
	/// Scaling applies only above the threshold, so 1000000 stays unscaled, while 2500000 with
	/// roundToMillions becomes 2.5 with an M suffix; millions win over thousands. OptionalDecimals
	/// drops the decimals when the fraction is under 0.01, so 2.5 prints 2.50 and 3.004 prints 3.
	/// NoDecimalsOverMillion tests the value after scaling.
	/// </summary>
	public static string CreditFormat(double value, bool roundToThousands = false, bool roundToMillions = false, DecimalFormat decimals = DecimalFormat.NoDecimals)
	{
		string suffix = string.Empty;
		if (roundToMillions && value > 1000000.0)
		{
			suffix = "M";
			value /= 1000000.0;
		}
		else if (roundToThousands && value > 1000.0)
		{
			suffix = "K";
			value /= 1000.0;
		}
		bool showDecimals = true;
		switch (decimals)
		{
		case DecimalFormat.NoDecimals:
			showDecimals = false;
			break;
		case DecimalFormat.NoDecimalsOverMillion:
			if (value > 1000000.0)
			{
				showDecimals = false;
			}
			break;
		case DecimalFormat.OptionalDecimals:
			if (Math.Abs(value % 1.0) < 0.01)
			{
				showDecimals = false;
			}
			break;
		case DecimalFormat.ShowDecimals:
			break;
		}
		if (!showDecimals)
		{
			return string.Format("{0:#,###0}{1}", value, suffix);
		}
		return string.Format("{0:#,###0.00}{1}", value, suffix);
	}

	/// <summary>
	/// Reparents the clone but restores its own local position and forces unit scale, so the
	/// prefab's position reads as relative to the new parent.
	/// </summary>
	public static GameObject InstantiateOnParent(GameObject original, Transform parentTransform)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(original) as GameObject;
		Vector3 localPosition = gameObject.transform.localPosition;
		gameObject.transform.parent = parentTransform;
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = localPosition;
		return gameObject;
	}

	public static DateTime? ToPST(DateTime? utc)
	{
		if (utc.HasValue)
		{
			return ToPST(utc.Value);
		}
		return default(DateTime?);
	}

	public static DateTime ToPST(DateTime utc)
	{
		// The input's Kind is overwritten to UTC before the conversion, so a local value is
		// shifted as though it were UTC.
		return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TimeZoneInfo.FindSystemTimeZoneById("America/Los_Angeles"));
	}

	public static DateTime PSTNow()
	{
		return ToPST(DateTime.UtcNow);
	}

	public static DateTime Now()
	{
		return DateTime.Now;
	}

	/// <summary>
	/// Counts day boundaries by truncating the whole days elapsed since a fixed epoch for each
	/// time. So 23:59 to 00:01 the next day counts as 1, even though two minutes passed. isUTC
	/// picks the clock used for now, and lastDateTime is used as given.
	/// </summary>
	public static int DaysSinceDate(DateTime lastDateTime, bool isUTC = false)
	{
		DateTime now = ((!isUTC) ? DateTime.Now : DateTime.UtcNow);
		DateTime epoch = new DateTime(1900, 1, 1);
		int today = (int)(now - epoch).TotalDays;
		int lastDay = (int)(lastDateTime - epoch).TotalDays;
		return today - lastDay;
	}

	/// <summary>
	/// Relabels the value as UTC before converting, so its original Kind is ignored; ConvertToUTC
	/// does the same with Local.
	/// </summary>
	public static DateTime ConvertToLocal(DateTime utc)
	{
		DateTime dateTime = DateTime.SpecifyKind(utc, DateTimeKind.Utc);
		return dateTime.ToLocalTime();
	}

	public static DateTime ConvertToUTC(DateTime local)
	{
		DateTime dateTime = DateTime.SpecifyKind(local, DateTimeKind.Local);
		return dateTime.ToUniversalTime();
	}

	public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
	{
		// Adding 7 before the modulo keeps the offset in 0 to 6, and a matching weekday returns
		// start itself. From a Friday asking for Monday, (1 - 5 + 7) % 7 gives 3 days.
		int daysAhead = ((day - start.DayOfWeek) + 7) % 7;
		return start.AddDays(daysAhead);
	}

	public static Platform GetPromoPlatform()
	{
		return Platform.Android;
	}

	/// <summary>
	/// Each of these Has checks reports whether PlatformConstants holds a config of the given type.
	/// </summary>
	public static bool HasApplovin()
	{
		return PlatformConstants.GetConfig<ApplovinConfig>() != null;
	}

	public static bool HasChartboost()
	{
		return PlatformConstants.GetConfig<ChartboostConfig>() != null;
	}

	public static bool HasAmazonAds()
	{
		return PlatformConstants.GetConfig<AmazonAdsConfig>() != null;
	}

	/// <summary>
	/// Replaces a bracketed placeholder only when its argument is given; null leaves that
	/// placeholder in the URL.
	/// </summary>
	public static string SetAdjustParams(string url, string campaign = null, string adgroup = null, string creative = null)
	{
		if (campaign != null)
		{
			url = url.Replace("[CAMPAIGN]", campaign);
		}
		if (adgroup != null)
		{
			url = url.Replace("[ADGROUP]", adgroup);
		}
		if (creative != null)
		{
			url = url.Replace("[CREATIVE]", creative);
		}
		return url;
	}

	public static string GetPlatformString()
	{
		return "Android";
	}

	/// <summary>
	/// Maps a few internal resource names to display labels and prints the count with group
	/// separators and no decimals, so Exp 12500 gives 12,500 Experience. Unknown names print as
	/// they are.
	/// </summary>
	public static string GetResourceDisplayString(Resource r)
	{
		string name = r.Name;
		switch (r.Name)
		{
		case "Exp":
			name = "Experience";
			break;
		case "VIPPoints":
			name = "VIP Points";
			break;
		case "PurchaseSweetenerToken":
			name = "Mystery Spins";
			break;
		}
		return string.Format("{0:N0} {1}", r.Count, name);
	}

	public static bool HasLifestreetAds()
	{
		return PlatformConstants.GetConfig<LifestreetConfig>() != null;
	}

	public static bool HasAdMobAds()
	{
		return PlatformConstants.GetConfig<AdMobConfig>() != null;
	}

	/// <summary>
	/// Coroutine. Each failure leaves through yield break before PromoteBundleToCurrent. So the
	/// stored config and disk copy change only after the bundle file parses and, when cards are
	/// needed, every card downloads and saves.
	/// </summary>
	public static IEnumerator TryDownloadBundleAndDependencies(RemoteAssetManager assetManager, tk2dSpriteCollectionData localLobbyCardSprites)
	{
		WWW bundlewww = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/Bundles.bytes");
		yield return bundlewww;
		if (!string.IsNullOrEmpty(bundlewww.error))
		{
			Debug.Log("Could not load bundle file from net: " + bundlewww.error);
			yield break;
		}
		BundleConfig bundleConfig = null;
		try
		{
			Stream s = new MemoryStream(bundlewww.bytes);
			bundleConfig = new BundleConfig(s);
			Debug.Log("Bundle file loaded from Net");
		}
		catch (Exception ex)
		{
			Debug.LogError("Exception while retrieving bundle file from net:\n" + ex);
			yield break;
		}
		SetBundleExperiments(bundleConfig);
		if (localLobbyCardSprites == null)
		{
			Debug.Log("No Local Lobby Card Sprites defined in lobby so no way to check if any should be remotely downloaded");
			PromoteBundleToCurrent(bundleConfig, bundlewww.bytes);
			yield break;
		}
		List<BundleDescription> bundles = bundleConfig.Bundles;
		// Only machines placed in some lobby layout are candidates for remote cards.
		HashSet<string> machineLayoutMap = new HashSet<string>();
		foreach (LobbyLayoutConfig layoutConfig in bundleConfig.LobbyLayouts)
		{
			for (int i = 0; i < layoutConfig.MachineName.Length; i++)
			{
				machineLayoutMap.Add(layoutConfig.MachineName[i]);
			}
		}
		List<BundleDescription> remoteCards = new List<BundleDescription>();
		foreach (BundleDescription bundle in bundles)
		{
			if (!machineLayoutMap.Contains(bundle.Name))
			{
				continue;
			}
			// A card is fetched when the local sprite collection lacks it and either its card size
			// differs between the previous and new config or it is not yet in RemoteLobbyCardMap.
			if (localLobbyCardSprites.GetSpriteIdByName(bundle.Name, -1) == -1)
			{
				CardSize currentCardSize = GetMachineCardSizeForBundle(bundle.Name, UserManager.Instance.User.LastBundleConfig);
				CardSize newCardSize = GetMachineCardSizeForBundle(bundle.Name, bundleConfig);
				bool cardSizeChanged = currentCardSize != newCardSize;
				if (cardSizeChanged || !RemoteLobbyCardMap.ContainsKey(bundle.Name))
				{
					remoteCards.Add(bundle);
					Debug.Log("Need to send HTTP request for remote lobby card: " + bundle.Name);
				}
			}
		}
		if (remoteCards.Count == 0)
		{
			PromoteBundleToCurrent(bundleConfig, bundlewww.bytes);
			yield break;
		}
		Dictionary<BundleDescription, RemoteTexture> bundleToCardMap = new Dictionary<BundleDescription, RemoteTexture>();
		RemoteDownloadCollection collection = new RemoteDownloadCollection(null);
		foreach (BundleDescription remoteCardBundle in remoteCards)
		{
			string url = RemoteAssetManager.GetLobbyCardUrl(remoteCardBundle, GetMachineCardSizeForBundle(remoteCardBundle.Name, bundleConfig));
			RemoteTexture remoteTexture = assetManager.Load<RemoteTexture>(url, remoteCardBundle.Version, 10);
			bundleToCardMap.Add(remoteCardBundle, remoteTexture);
			collection.Add(remoteTexture);
		}
		while (collection.IsDownloading)
		{
			yield return null;
		}
		if (!collection.DidComplete())
		{
			yield break;
		}
		try
		{
			foreach (KeyValuePair<BundleDescription, RemoteTexture> kvp in bundleToCardMap)
			{
				// A missing texture stops the update. Cards saved earlier in this loop stay in the
				// map and on disk, but the config is not promoted.
				if (kvp.Value == null || kvp.Value.Texture == null)
				{
					yield break;
				}
				RemoteLobbyCardMap[kvp.Key.Name] = kvp.Value.Texture;
				File.WriteAllBytes(Path.Combine(Application.persistentDataPath, kvp.Key.Name + ".png"), kvp.Value.WWW.bytes);
			}
		}
		catch (Exception ex)
		{
			Debug.LogError("Failed to save remote lobby cards to disk: " + ex.Message);
			yield break;
		}
		PromoteBundleToCurrent(bundleConfig, bundlewww.bytes);
	}

	/// <summary>
	/// The first three experiments all set the bundle and lobby layout variants, so when several
	/// are present the last one checked wins.
	/// </summary>
	public static void SetBundleExperiments(BundleConfig config)
	{
		if (UserManager.Instance.HasExperiment("Bundles"))
		{
			config.BundleVariants.SetVariant(UserManager.Instance.GetExperiment("Bundles"));
			config.LobbyLayoutVariants.SetVariant(UserManager.Instance.GetExperiment("Bundles"));
		}
		if (UserManager.Instance.HasExperiment("VivaBundles3"))
		{
			int experiment = UserManager.Instance.GetExperiment("VivaBundles3");
			config.BundleVariants.SetVariant(experiment);
			config.LobbyLayoutVariants.SetVariant(experiment);
		}
		if (UserManager.Instance.HasExperiment("NewStartingMachine"))
		{
			int experiment = UserManager.Instance.GetExperiment("NewStartingMachine");
			config.BundleVariants.SetVariant(experiment);
			config.LobbyLayoutVariants.SetVariant(experiment);
		}
		if (UserManager.Instance.HasExperiment("AdThrottles"))
		{
			config.AdThrottleVariants.SetVariant(UserManager.Instance.GetExperiment("AdThrottles"));
		}
		if (UserManager.Instance.HasExperiment("WatchToEarnBalance"))
		{
			config.WatchToEarnConfigVariants.SetVariant(UserManager.Instance.GetExperiment("WatchToEarnBalance"));
		}
	}

	private static CardSize GetMachineCardSizeForBundle(string machineName, BundleConfig bundle)
	{
		if (bundle == null || string.IsNullOrEmpty(machineName))
		{
			return CardSize.Small;
		}
		// The size comes from the first layout listing the machine and from the column of its
		// slot; index 7 with CellsOnX 3 is column 1. A null config, an empty name or an unlisted
		// machine gives Small.
		LobbyLayoutConfig lobbyLayoutConfig = bundle.LobbyLayouts.FirstOrDefault((LobbyLayoutConfig l) => l.MachineName.Contains(machineName));
		if (lobbyLayoutConfig == null)
		{
			return CardSize.Small;
		}
		int index = Array.IndexOf(lobbyLayoutConfig.MachineName, machineName);
		int column = index % LobbyLayoutConfig.CellsOnX;
		return lobbyLayoutConfig.GetSizeForColumn(column);
	}

	/// <summary>
	/// Stores the config on the user, reapplies experiments, writes the raw bytes to disk, marks
	/// the source as Web and refreshes the BundleTracker text.
	/// </summary>
	private static void PromoteBundleToCurrent(BundleConfig bundleConfig, byte[] bytes)
	{
		if (bundleConfig != null)
		{
			UserManager.Instance.User.LastBundleConfig = bundleConfig;
			SetBundleExperiments(UserManager.Instance.User.LastBundleConfig);
			File.WriteAllBytes(Application.persistentDataPath + "/" + PreLobbyLogic.DISK_BUNDLE_BYTES_NAME, bytes);
			PreLobbyLogic.CONFIG_LOADED_FROM = "Web";
			BundleTracker bundleTracker = GameObject.Find("BundleTracker").GetComponent<BundleTracker>();
			bundleTracker.updateText();
		}
	}
}
