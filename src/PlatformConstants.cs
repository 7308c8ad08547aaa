/*
 * Holds app-wide static settings and a list of per-service config objects that other code reads.
 * Field initializers run first. Then the static constructor fills Persistence, the incentives and
 * the config list, and tunes some entries after adding them. Callers fetch a service's settings
 * with GetConfig<T>.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Bugsnag;
using Engine;

public class PlatformConstants
{
	/// <summary>
	/// The static constructor replaces this initial empty list with the full one; a readonly static
	/// field may still be assigned there.
	/// </summary>
	private static readonly List<System.Object> PlatformConfigs = new List<object>();

	public static IPersistence[] Persistence;
	public static List<Incentive> RetentionIncentives;
	public static Incentive AfterNoonIncentive;
	public static string FACEBOOK_APP_ID = "YOUR_FACEBOOK_APP_ID";
	public static string FACEBOOK_STAGING_APP_ID = "YOUR_FACEBOOK_STAGING_APP_ID";
	public static string FACEBOOK_LIKE_URL = "https://www.facebook.com/pages/Multispin-Slots-Community/YOUR_FACEBOOK_PAGE_ID";
	
	public static string APP_PREFIX = "mts";
	public static string LINK_SCHEME = "Multispin";
	
	public static string GAME_VERSION = "1.12.0";
	public static string STATS_GAME_VERSION = "1.12.0";
	
	public static string APP_TYPE = "slots";
	
	/// <summary>
	/// The environment variable, when set, overrides the default content host.
	/// </summary>
	public static string REMOTE_BASE = Environment.GetEnvironmentVariable("MULTISPIN_CONTENT_BASE") ?? "https://assets.slotstudio.example";
	/// <summary>
	/// Static initializers run in textual order, so REMOTE_BASE is already set here. A later change
	/// to REMOTE_BASE does not update this value.
	/// </summary>
	public static string REMOTE_GAME_BASE = REMOTE_BASE + "/Multispin";
	
	public static string SUPPORT_EMAIL = "support@slotstudio.example";
	public static string SUPPORT_EMAIL_VIP = "vip@slotstudio.example";
	public static string SUPPORT_FAQ = "https://help.slotstudio.example/hc/en-us";
	public static string HIGHEST_WIN_LEADERBOARD_NAME = "MRHighestWinLeaderboard";
	public static string DATE_CONSECUTIVE_DAILY_BONUS_COLLECT = "ConsecutiveDailyBonusCollect";
	public static string DATE_CONSECUTIVE_DAILY_BONUS_LOCALE = "ConsecutiveDailyBonusLocale";
	public static string RESOURCE_DAILY_BONUS_STREAK = "DailyBonusStreak";
	
	public static PurchaseManager PurchaseManager = new PurchaseManager ();
	
	public static double StartingCredits = 2000;

	static PlatformConstants ()
	{
		// Only local file persistence is configured.
		Persistence = new IPersistence[] {
			new LocalFilePersistence()
		};

		PlatformConfigs = new List<System.Object> {
			new AdjustConfig("YOUR_ADJUST_APP_TOKEN", "YOUR_ADJUST_EVENT_TOKEN_1", "YOUR_ADJUST_EVENT_TOKEN_2", "YOUR_ADJUST_EVENT_TOKEN_3"),
			new ChartboostConfig("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE"),
			new GooglePaymentConfig("YOUR_GOOGLE_PLAY_LICENSE_KEY"),
			new RateAppConfig("market://details?id=com.example.multispin"),
			new AdMobConfig("YOUR_ADMOB_AD_UNIT_ID_1", "YOUR_ADMOB_AD_UNIT_ID_2"),
			new ApplovinConfig()};
		
		
		// Five retention entries: the first argument steps 1, 2, 3, 5, 7, the second stays 500,
		// and the third climbs by 1000 from 11000.
		RetentionIncentives = new List<Incentive> {
			new RetentionIncentive ().Init (1, 500, 11000),
			new RetentionIncentive ().Init (2, 500, 12000),
			new RetentionIncentive ().Init (3, 500, 13000),
			new RetentionIncentive ().Init (5, 500, 14000),
			new RetentionIncentive ().Init (7, 500, 15000)
		};
		
		AfterNoonIncentive = new NoonIncentive ().Init (2000);
		
		PlatformConfigs.Add(new AmplitudeConfig ("YOUR_AMPLITUDE_API_KEY","YOUR_AMPLITUDE_STAGING_API_KEY"));
		PlatformConfigs.Add (new ParseConfig ("YOUR_PARSE_APPLICATION_ID", "YOUR_PARSE_DOTNET_KEY",
		                                     "YOUR_PARSE_REST_KEY"));
		PlatformConfigs.Add (new BugsnagConfig ("YOUR_BUGSNAG_API_KEY", LogSeverity.Error));
		PlatformConfigs.Add (new FacebookConfig {
			CreditGrantOnSignup = 1000
		});
		
		PlatformConfigs.Add (new FacebookGiftConfig {
			Gifts = new List<OpenGraphGift>{ 
				new OpenGraphGift {
					ObjectId = "YOUR_OPEN_GRAPH_OBJECT_ID",
					Title = "Send Credits to your friends",
					Message = "Gift free credits to your friends",
					Data = "{\"type\":\"credits\"}"
				}
			}
		});

		// The entry is found by type after being added and edited in place, so these incentive
		// amounts reach every later GetConfig<RateAppConfig> caller.
		var rateAppConfig = PlatformConfigs.FirstOrDefault (o => o is RateAppConfig) as RateAppConfig;
		if (rateAppConfig != null) {
			rateAppConfig.CreditIncentive = 1000;
			rateAppConfig.CreditReviewIncentive = 2000;
		}
		
		// These entries start with empty lists rather than null, so they hold no shifts, ids or
		// amounts yet.
		PlatformConfigs.Add (new CarouselConfig { Shifts = new List<CarouselConfig.ShiftAmount> () });
		PlatformConfigs.Add (new AmazonAdsConfig ("YOUR_AMAZON_ADS_APP_KEY"));
		PlatformConfigs.Add (new LifestreetConfig ("YOUR_LIFESTREET_SITE_ID", "YOUR_LIFESTREET_SLOT_ID", "YOUR_LIFESTREET_AD_KEY"));
		PlatformConfigs.Add (new ExperimentTiersConfig { TieredUserIds = new List<List<string>> () });
		PlatformConfigs.Add (new StartingCreditConfig { CreditAmount = new List<double> () });

		// Tiers run in rising PointRequirement order, from 0 for Bronze to 1,000,000 for Black,
		// and both bonus values rise with them.
		PlatformConfigs.Add (new VIPConfig {
			PointsEarnedPerDollar = 100,
			GrandFatherCreditsPerDollar = 0,
			Tiers = new [] { 
				new VIPTier {Name = "Bronze", CreditBonusPercent = 0, DailyBonusPercent = 0, PointRequirement = 0},
				new VIPTier {Name = "Silver", CreditBonusPercent = 0.1f, DailyBonusPercent = 0.1f, PointRequirement = 2000},
				new VIPTier {Name = "Gold", CreditBonusPercent = 0.3f, DailyBonusPercent = 0.3f, PointRequirement = 6000},
				new VIPTier {Name = "Sapphire", CreditBonusPercent = 0.5f, DailyBonusPercent = 0.5f, PointRequirement = 15000},
				new VIPTier {Name = "Emerald", CreditBonusPercent = 0.75f, DailyBonusPercent = 0.75f, PointRequirement = 100000},
				new VIPTier {Name = "Diamond", CreditBonusPercent = 1, DailyBonusPercent = 1, PointRequirement = 500000},
				new VIPTier {Name = "Black", CreditBonusPercent = 1.5f, DailyBonusPercent = 1.5f, PointRequirement = 1000000}
			}
		});
	}


	public static ConfigType GetConfig<ConfigType> () 
		where ConfigType : class
	{
		if (PlatformConfigs == null)
			return default (ConfigType);
		var type = typeof(ConfigType);
		// Types are compared exactly, so a subclass of the requested type is not returned; with no
		// match the result is null.
		return PlatformConfigs.FirstOrDefault (config => config.GetType () == type) as ConfigType;
	}
}
