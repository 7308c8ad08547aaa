/*
 * Records gameplay, economy, purchase and session analytics for the current user and sends them
 * through RocketAmplitude, Adjust and the Facebook SDK. Every event goes through LogEvent, which
 * adds a "sum" value, builds user properties with AppendSegmentationStats, runs the hooks, and
 * then sends the event. SessionStart attaches LogSeedStats as a hook so that seed counts are added
 * to selected events. SessionStart treats a launch as a new session on a fresh install or when
 * more than SESSION_TIMEOUT seconds have passed since the time stamped by SessionEnd. On a new
 * session it first flushes the previous session's totals with SendSessionEndData and then logs the
 * start-of-session events. Heartbeat counters and spin records stay in memory until a caller reads
 * them and clears them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.adjust.sdk;
using Engine;
using Engine.Machine;
using Facebook.Unity;

/// <summary>
/// Singleton reached through Instance, whose per-process state (initialisation flags, FTUE
/// counters, heartbeat buffers, session snapshots) lives only in memory, while session and purchase
/// totals are written onto the user's Stats and persisted through UserManager.Save.
/// </summary>
public class StatsManager
{
    /// <summary>
    /// Stat names accepted by AppendHeartbeatStatsData; Inflow, Outflow, Spins, Bonus and Freespins
    /// are stored per source as "&lt;stat&gt;_&lt;source&gt;", while the four win kinds are stored
    /// under the bare name.
    /// </summary>
    public const string HEARTBEAT_INFLOW = "Inflow";
    public const string HEARTBEAT_OUTFLOW = "Outflow";
    public const string HEARTBEAT_SPINS = "Spins";
    public const string HEARTBEAT_BONUS = "Bonus";
    public const string HEARTBEAT_FREESPINS = "Freespins";
    public const string HEARTBEAT_BIGWIN = "BigWin";
    public const string HEARTBEAT_MEGAWIN = "MegaWin";
    public const string HEARTBEAT_EPICWIN = "EpicWin";
    public const string HEARTBEAT_FIVEOFAKIND = "5OfAKind";

    /// <summary>
    /// Backing field for Instance, created lazily on first access; the private constructor keeps
    /// this the only way to get an instance.
    /// </summary>
    private static StatsManager instance;

    /// <summary>
    /// Together with InitializedByLoad, this makes Init run its Amplitude setup once; SessionStart
    /// clears both to force a fresh setup after a session timeout.
    /// </summary>
    private bool Initialized = false;
    private bool InitializedByLoad = false;

    /// <summary>
    /// Compared against TotalSeconds in SessionStart, so the value is in seconds: with 30, a
    /// relaunch 45 seconds after SessionEnd starts a new session, and one after 20 seconds does
    /// not.
    /// </summary>
    public static long SESSION_TIMEOUT = 30;
    
    /// <summary>
    /// Gate for all FTUE counters and milestones; NewInstall switches it on, and because it is
    /// public, other code can switch it as well.
    /// </summary>
    public bool TrackFTUE = false;
    
    /// <summary>
    /// Invoked by LogEvent with the event's own parameter dictionary before sending, so any
    /// subscriber can add keys that then reach Amplitude; LogSeedStats is attached here by
    /// SessionStart.
    /// </summary>
    public Action<string, Dictionary<string, object>> LogEventHook { get; set; }
    /// <summary>
    /// Invoked by LogEvent with the user-property dictionary, after segmentation stats are filled
    /// in and before they are sent, so subscribers can change them.
    /// </summary>
    public Action<string, Dictionary<string, object>> UserPropertyHook { get; set; }
    /// <summary>
    /// Names of FTUE milestones already fired, used by FTUEMilestone to fire each name at most once
    /// per process.
    /// </summary>
    public List<string> TrackedFTUEMilestones = new List<string>();

    /// <summary>
    /// FTUE counters start at zero each process and are never persisted here, so milestone
    /// numbering restarts if the app restarts while TrackFTUE is set again.
    /// </summary>
    private int FTUESpinCount = 0;
    private int FTUEBigWinCount = 0;
    private int FTUEFreeSpinCount = 0;
    private int FTUEBonusCount = 0;
    /// <summary>
    /// Starts at 1 rather than 0; floor(1/500) is still 0, so the first credit milestone is still
    /// ftue_credits_500.
    /// </summary>
    private double FTUEHighestCredits = 1;

    /// <summary>
    /// Snapshot taken by SetSessionStartStats at each new session and copied into the user
    /// properties of every later event; it stays null until the first new session.
    /// </summary>
    private Dictionary<string, object> sessionStartStats = null;
    /// <summary>
    /// Dictionary set by SetSocialStats and merged last in AppendSegmentationStats, so its keys
    /// override any earlier user-property key with the same name.
    /// </summary>
    private Dictionary<string, object> socialStats = null;

    /// <summary>
    /// Makes SendExperimentStats send once; nothing in this class sets it back to false.
    /// </summary>
    private bool sentThisSession = false;
    
    /// <summary>
    /// Running totals for heartbeat stats, keyed as described for the HEARTBEAT constants, held
    /// until ClearGameplayHeartbeatStatsData.
    /// </summary>
    private Dictionary<string, double> gameplayHeartbeatStats = new Dictionary<string, double>();
    /// <summary>
    /// Serialised spin records keyed "0", "1", "2"… in the order they were appended since the last
    /// clear.
    /// </summary>
    private Dictionary<string, string> spinHeartbeatStats = new Dictionary<string, string>();

    private StatsManager()
    {
    }

    /// <summary>
    /// Runs only while both flags are false, so repeated calls are no-ops; the flags are set even
    /// when no AmplitudeConfig exists, so a missing config is not retried until SessionStart resets
    /// them.
    /// </summary>
    public void Init(bool byLoad = false)
    {
        if (!this.Initialized && !this.InitializedByLoad)
        {
            // Without an AmplitudeConfig the RocketAmplitude setup is skipped entirely, but
            // LogEvent still calls RocketAmplitude on every event.
            AmplitudeConfig config = PlatformConstants.GetConfig<AmplitudeConfig>();
            if (config != null)
            {
                var apiKey = config.Key;
                bool logging = false;


                // UseAdID is called before init, and startSession after it, so the session begins
                // on an initialised client.
                RocketAmplitude.Instance.UseAdID();
                RocketAmplitude.Instance.init(apiKey);
                RocketAmplitude.Instance.startSession();
                RocketAmplitude.Instance.logging = logging;
            }

            this.Initialized = true;
            // Records whether the one-time setup came from a load path; it only matters as a
            // second guard in the condition above.
            this.InitializedByLoad = byLoad;
        }
    }

    public static StatsManager Instance
    {
        get
        {
            if (instance == null)
                instance = new StatsManager();
            return instance;
        }
    }

    /// <summary>
    /// Event names that LogSeedStats decorates with seed counts; they are all lowercase because
    /// LogSeedStats lowercases the incoming name before the lookup, so "startSessionPlayerInfo" and
    /// "economyCreditInflow" match.
    /// </summary>
    private static HashSet<string> EventNamesForSeedTracking = new HashSet<string>()
    {
        "buypageclickpackage",
        "buypagepurchasesuccess",
        "buypageview",
        "economycreditinflow",
        "economycreditoutflow",
        "levelup",
        "outofcredits",
        "purchase",
        "purchase_invalid",
        "purchase_unsure",
        "purchase_verified",
        "ratemachinedialogcancel",
        "ratemachinedialogcompleted",
        "ratemachinedialogview",
        "selectmachine",
        "session_start",
        "session_end",
        "startsessionplayerinfo",
        "tournament"
    };
    /// <summary>
    /// Subset of the tracked names that gets the seed counts for every machine in the user's last
    /// bundle config, instead of for one machine only.
    /// </summary>
    private static HashSet<string> EventNamesNeedingAllMachineSeeds = new HashSet<string>()
    {
        "session_start",
        "session_end",
        "startsessionplayerinfo"
    };

    /// <summary>
    /// Hook on LogEventHook that adds "FTUESeed_&lt;machine&gt;" and "Seed_&lt;machine&gt;"
    /// resource counts to the event's parameters, but only when the user actually holds those
    /// resources. For example, a "purchase" event after spinning machine M1 gains "Seed_M1" if the
    /// user has that resource.
    /// </summary>
    private void LogSeedStats(string eventName, Dictionary<string, object> data)
    {
        // Lowercased copy used only for the set lookups and the "selectmachine" check; the event
        // keeps its original spelling.
        eventName = eventName.ToLower();
        if (!EventNamesForSeedTracking.Contains(eventName))
        {
            return;
        }

        bool isSessionOrPlayerInfo = EventNamesNeedingAllMachineSeeds.Contains(eventName);

        User user = UserManager.Instance.User;
        // Session and player-info events walk every bundle; a missing bundle config or bundle list
        // silently adds nothing.
        if (isSessionOrPlayerInfo)
        {
            if (user.LastBundleConfig == null)
            {
                return;
            }
            List<BundleDescription> bundles = user.LastBundleConfig.Bundles;
            if (bundles == null)
            {
                return;
            }
            foreach (BundleDescription bundleDescription in bundles)
            {
                // Null entries and unnamed bundles are skipped, because their key would be just
                // the bare prefix.
                if (bundleDescription == null || string.IsNullOrEmpty(bundleDescription.Name))
                {
                    continue;
                }
                string ftueKey = "FTUESeed_" + bundleDescription.Name;
                string key = "Seed_" + bundleDescription.Name;

                if (user.Resources.ContainsKey(ftueKey))
                {
                    // Dictionary.Add is used here, so each key must not already be in the event's
                    // parameters.
                    data.Add(ftueKey, user.GetResource(ftueKey).Count);
                }
                if (user.Resources.ContainsKey(key))
                {
                    data.Add(key, user.GetResource(key).Count);
                }
            }
        }
        else
        {
            // Other events use the machine last spun this session; for "selectmachine", the
            // event's own "machine" value takes priority, so the newly chosen machine is reported.
            string machineSpun = UserManager.Instance.LastMachineSpunInSession;
            if (eventName == "selectmachine" && data.ContainsKey("machine"))
            {
                machineSpun = (string)data["machine"];
            }
            // Before any spin and without a machine parameter, there is no machine to report, so
            // nothing is added.
            if (string.IsNullOrEmpty(machineSpun))
            {
                return;
            }
            string ftueKey = "FTUESeed_" + machineSpun;
            string key = "Seed_" + machineSpun;
            
            if (user.Resources.ContainsKey(ftueKey))
            {
                data.Add(ftueKey, user.GetResource(ftueKey).Count);
            }
            if (user.Resources.ContainsKey(key))
            {
                data.Add(key, user.GetResource(key).Count);
            }
        }
    } 

    #region Rocket Amplitude implementation

    /// <summary>
    /// Forwards the id only when an AmplitudeConfig exists, which matches the condition under which
    /// Init sets up the client.
    /// </summary>
    public void SetUserId(string userId)
    {
        if (PlatformConstants.GetConfig<AmplitudeConfig>() != null)
        {
            RocketAmplitude.Instance.setUserId(userId);
        }
    }

    public void SetAge(int age)
    {
        // not implemented by amplitude
    }

    public void SetGender(int gender)
    {
        // not implemented by amplitude
    }

    #endregion

    /// <summary>
    /// Record a quick single-event event.
    /// </summary>
    public void QuickEvent(string eventName, bool primary = false)
    {
        // A fresh dictionary is passed each time, so LogEvent's Add of "sum" always starts from an
        // empty set.
        LogEvent(eventName, new Dictionary<string, object>(), false, 0, primary);
    }

    /// <summary>
    /// Fires a named milestone once, and only while TrackFTUE is on; the name is recorded even
    /// though Milestone itself sends nothing.
    /// </summary>
    public void FTUEMilestone(string eventName)
    {
        if (this.TrackFTUE && !this.TrackedFTUEMilestones.Contains(eventName))
        {
            this.Milestone(eventName);
            this.TrackedFTUEMilestones.Add(eventName);
        }
    }

    /// <summary>
    /// Increments the spin count and fires a milestone on every 15th spin up to 300, giving
    /// ftue_spins_15, ftue_spins_30 … ftue_spins_300, twenty milestones in all; spin 301 onward
    /// fires none.
    /// </summary>
    public void FTUESpin()
    {
        if (this.TrackFTUE)
        {
            this.FTUESpinCount++;

            if (this.FTUESpinCount % 15 == 0
                && this.FTUESpinCount > 0
                && this.FTUESpinCount <= 300)
            {
                this.FTUEMilestone("ftue_spins_" + this.FTUESpinCount);
            }
        }
    }

    /// <summary>
    /// Fires ftue_bigwin_1 through ftue_bigwin_10 for the first ten big wins; later ones are only
    /// counted.
    /// </summary>
    public void FTUEBigWin()
    {
        if (this.TrackFTUE)
        {
            this.FTUEBigWinCount++;

            if (this.FTUEBigWinCount <= 10)
            {
                this.FTUEMilestone("ftue_bigwin_" + this.FTUEBigWinCount);
            }
        }
    }

    /// <summary>
    /// Same pattern as FTUEBigWin for free spins: milestones 1 to 10, then counting only.
    /// </summary>
    public void FTUEFreeSpin()
    {
        if (this.TrackFTUE)
        {
            this.FTUEFreeSpinCount++;

            if (this.FTUEFreeSpinCount <= 10)
            {
                this.FTUEMilestone("ftue_freespin_" + this.FTUEFreeSpinCount);
            }
        }
    }

    /// <summary>
    /// Same pattern for bonuses: ftue_bonus_1 to ftue_bonus_10.
    /// </summary>
    public void FTUEBonus()
    {
        if (this.TrackFTUE)
        {
            this.FTUEBonusCount++;

            if (this.FTUEBonusCount <= 10)
            {
                this.FTUEMilestone("ftue_bonus_" + this.FTUEBonusCount);
            }
        }
    }

    /// <summary>
    /// True only during FTUE when exactly six spins have been counted and none of the requested
    /// kind has happened yet. HEARTBEAT_BONUS checks the bonus count; any other string checks the
    /// free-spin count. Spin 5 or spin 7 returns false, so a caller must ask on the spin where the
    /// count is 6.
    /// </summary>
    public bool ShouldTriggerFTUEBonus(string type = HEARTBEAT_BONUS)
    {
        if (this.TrackFTUE)
        {
            if (type == StatsManager.HEARTBEAT_BONUS)
            {
                if (this.FTUEBonusCount == 0 && this.FTUESpinCount == 6)
                {
                    return true;
                }
            }
            else
            {
                if (this.FTUEFreeSpinCount == 0 && this.FTUESpinCount == 6)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reads the user's current credits and fires a milestone for every 500-credit step crossed
    /// above the highest balance seen so far.
    /// </summary>
    public void FTUECredits()
    {
        if (this.TrackFTUE)
        {
            double newCredits = UserManager.Instance.User.Credits;

            // Only new highs count, and only while the previous high is at most 10000; one jump
            // can still pass 10000, after which no further milestones fire.
            if (newCredits > this.FTUEHighestCredits &&
                this.FTUEHighestCredits <= 10000)
            {
                // Worked example: a previous high of 1 and a new balance of 1600 give oldPause 0
                // and newPause 3, so ftue_credits_500, ftue_credits_1000 and ftue_credits_1500
                // fire in order and the high becomes 1600.
                int newPause = Convert.ToInt32(Math.Floor(newCredits / 500.0));
                int oldPause = Convert.ToInt32(Math.Floor(this.FTUEHighestCredits / 500.0));

                if (newPause > oldPause)
                {
                    for (int i = oldPause + 1; i <= newPause; i++)
                    {
                        this.FTUEMilestone("ftue_credits_" + (i * 500).ToString());
                    }
                }

                // Updated on every new high, even one that crosses no 500 step, so a later rise is
                // measured from this value.
                this.FTUEHighestCredits = newCredits;
            }
        }
    }

    #region Amplitude implementation

    public void Milestone(string eventName)
    {
        // Not supported in amplitude
    }

    /// <summary>
    /// Quick function to convert unity param format to normal strings
    /// </summary>
    public Dictionary<string, string> ConvertParamsToString(Dictionary<string, object> parameters, int maxParams = 0)
    {
        Dictionary<string, string> newParams = new Dictionary<string, string>();
        
        int index = 0;
        foreach (KeyValuePair<string, object> paramPair in parameters)
        {
            if (paramPair.Key != null && paramPair.Value != null)
            {
                newParams[paramPair.Key] = paramPair.Value.ToString();
            }
            else
            {
                Debug.LogError(string.Format("Stats Null Param: key - {0}", paramPair.Key));
            }

            if (maxParams > 0)
            {
                index++;
                if (index >= maxParams)
                {
                    break;
                }
            }
        }
        return newParams;
    }

    /// <summary>
    /// Record a standard event
    /// </summary>
    public void LogEvent(string eventName, Dictionary<string, object> parameters, bool isTimed=false, long CLV=0, bool primary=false, double sum=0)
    {
        // Added before the hooks run, so LogEventHook subscribers already see "sum".
        parameters.Add("sum",sum);
        // Amplitude User Properties
        Dictionary<string, object> userProperties = new Dictionary<string, object>();
        // Every event rebuilds the full set of user properties, which also updates the high-roller
        // flag on the user's stats as a side effect.
        AppendSegmentationStats(userProperties);
        
        if (LogEventHook != null)
        {
            // Runs before logEvent, so keys added by LogSeedStats are part of what is sent.
            LogEventHook(eventName, parameters);
        }

        if (UserPropertyHook != null)
        {
            UserPropertyHook(eventName, userProperties);
        }

        // Set User Properties
        RocketAmplitude.Instance.setUserProperties(userProperties);

        // Log Event
        RocketAmplitude.Instance.logEvent(eventName, parameters); 
    }

    /// <summary>
    /// Decides whether this launch or resume begins a new session. A missing install date or a gap
    /// longer than SESSION_TIMEOUT since SessionEnd counts as new; a relaunch with no end stamp and
    /// an existing install date does not. A new session flushes the old one's totals, snapshots the
    /// start stats, logs the session events, and updates daily counters; otherwise it only handles
    /// the UpdatedThisSession flag.
    /// </summary>
    public void SessionStart()
    {
        bool newSession = false;
        User user = UserManager.Instance.User;

        if (user.Stats.InstallDate == null)
        {
            // NewInstall stamps InstallDate, which the session events below read with .Value.
            NewInstall();
            newSession = true;
        }

        // Starting new session if the old session passed the timeout
        if (user.Stats.LastPossibleSessionEnd != null)
        {
            Debug.Log("Since session end: " + (DateTime.UtcNow - user.Stats.LastPossibleSessionEnd.Value).TotalSeconds);
        }

        if ((user.Stats.LastPossibleSessionEnd != null) &&
            (DateTime.UtcNow - user.Stats.LastPossibleSessionEnd.Value).TotalSeconds > StatsManager.SESSION_TIMEOUT)
        {
            // Clearing both flags lets Init run its Amplitude setup again, which starts a new
            // Amplitude session.
            newSession = true;
            this.Initialized = false;
            this.InitializedByLoad = false;
            this.Init();
        }

        // Do not add multiple log event hooks
        this.LogEventHook -= this.LogSeedStats;
        this.LogEventHook += this.LogSeedStats;

        if (newSession)
        {
            // Send all data from last session
            if (!user.Stats.SessionDataFlushed)
            {
                this.SendSessionEndData();
            }

            user.Stats.SessionDataFlushed = false;
            user.Stats.HasSpunOnceThisSession = false;

            // Taken before any session event is logged, so even the events below carry the
            // sessionStart* properties.
            this.SetSessionStartStats();
            

            // Counted once per new session, not per resume inside the timeout.
            UserManager.Instance.User.GetResource("Sessions").Count++;

            Dictionary<string, object> sessionStats = new Dictionary<string, object>();
            sessionStats.Add("level", user.Level.LevelNum.ToString());
            sessionStats.Add("UserID", user.UserID);
            sessionStats.Add("levelBucket", this.getLevelBucket(user.Level.LevelNum));
            sessionStats.Add("installWeek", this.GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d"));
            sessionStats.Add("payerStatus", user.Stats.PayerStatus.ToString());
            sessionStats.Add("playerTenure", Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString());
            sessionStats.Add("totalCredits", user.Credits.ToString());
            sessionStats.Add("totalCreditsBucket", getCreditsBucket(user.Credits));
            sessionStats.Add("pendingIncentives", user.PendingIncentives.Count.ToString());
            sessionStats.Add("currentSpins", user.GetResource(LobbyWheelMachine.SpinAmountKey).Count);
            
            VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
            if (vipConfig != null)
            {
                sessionStats["vipTier"] = VIPUserEx.CalculateVIPTier(user, vipConfig.Tiers);
                sessionStats["vipPoints"] = VIPUserEx.GetVIPPoints(user);
            }

            GameEvent activeEvent = GameEventManager.Instance.ActiveEvent;
            if (activeEvent != null)
            {
                sessionStats["activeEvent"] = activeEvent.Key;
            }
            
            // Adds one "machineLevel_<name>" entry per bundle; a bundle name repeated in the list
            // overwrites the earlier value.
            foreach (BundleDescription machine in user.LastBundleConfig.Bundles)
            {
                sessionStats["machineLevel_" + machine.Name] = machine.Level;
            }
            
            // The player-info event is logged from Facebook callbacks, so it can arrive after
            // SessionStart has returned. A direct app link with no error is used first; otherwise
            // the deferred link is fetched, stored on IncentiveManager when found, and the event
            // is logged with or without "deepLink". On either path it is logged once.
            FB.GetAppLink(delegate(IAppLinkResult result) 
            {
                if (result != null && string.IsNullOrEmpty(result.Error))
                {
                    // Url takes priority; TargetUrl is used only when Url is empty.
                    var url = string.IsNullOrEmpty(result.Url) ? result.TargetUrl : result.Url;
                    if (!string.IsNullOrEmpty(url))
                    {
                        sessionStats["deepLink"] = url;
                        
                        this.LogEvent("startSessionPlayerInfo", sessionStats, false, 0, true);
                        return;
                    }
                }
                FB.Mobile.FetchDeferredAppLinkData(delegate(IAppLinkResult defferedResult)
                {
                    if (defferedResult != null && string.IsNullOrEmpty(defferedResult.Error))
                    {                        
                        var url = string.IsNullOrEmpty(defferedResult.Url) ? defferedResult.TargetUrl : defferedResult.Url;
                        if (!string.IsNullOrEmpty(url))
                        {
                            IncentiveManager.DefferedAppLink = url;
                            sessionStats["deepLink"] = url;
                        }
                    }
                    
                    this.LogEvent("startSessionPlayerInfo", sessionStats, false, 0, true);
                });
            });
            
            // Payers also get their purchase totals at every new session.
            if (user.Stats.PayerStatus)
            {
                this.LogEvent("startSessionPurchaseHistory",
                    new Dictionary<string, object>()
                    {
                        {"totalPurchased",user.Stats.SumPurchases.ToString()},
                        {"firstPurchasePrice",user.Stats.FirstPurchasePrice.ToString()},
                        {"totalTransactions", user.Stats.TotalTransactions.ToString()},
                        {"totalSpend", user.Stats.TotalSpend.ToString()}
                    },
                    false, 0, true);
            }
            
            Debug.Log("USER LAST DAY: " + user.Stats.LastPlayed);
            

            // Everything below that depends on a previous play time is skipped on the very first
            // session, when LastPlayed is still null.
            if (user.Stats.LastPlayed != null)
            {
                TimeSpan daysSinceLast = DateTime.UtcNow - user.Stats.LastPlayed.Value;
                // Logged after a gap of more than 7 days: a 12.5-day gap gives bucket "7d", and a
                // 40-day gap gives "30d".
                if (daysSinceLast.TotalDays > 7)
                {                   
                    this.LogEvent("reactivate", new Dictionary<string,object>()
                    {
                        {"lastPlayed", daysSinceLast.TotalDays.ToString()},
                        {"reactivateBucket", (daysSinceLast.TotalDays > 30) ? "30d" : "7d"},
                        {"reactivationWeek", this.GetWeekOf(Util.ToPST(DateTime.UtcNow)).ToString("d")},
                        {"reactivationDay", Util.ToPST(DateTime.UtcNow).ToString("d")}
                    });
                }

                // Difference in whole calendar days between local "now" and local last play, found
                // by flooring each date's day count from DateTime.MinValue. Last play at 23:50 and
                // a resume at 00:10 the next day give 1 even though only 20 minutes passed.
                var numberOfDays = Math.Floor(Util.ConvertToLocal(DateTime.UtcNow).Subtract(DateTime.MinValue).TotalDays) - Math.Floor(Util.ConvertToLocal(user.Stats.LastPlayed.Value).Subtract(DateTime.MinValue).TotalDays);
                Debug.Log("TOTAL DAY DELTA: " + numberOfDays);
                // Any new calendar day lets the daily bonus be collected again.
                if (numberOfDays >= 1)
                {
                    user.GetResource("Daily_Bonus_Collected").Count = 0;
                }
                // Skipping a full calendar day breaks the streak; the first-session-of-day block
                // below may then raise it back to 1.
                if (numberOfDays >= 2)
                {
                    user.GetResource("Concurrent_Days_Played").Count = 0;
                }

                // This gift-received resource is reset at every new session that has a previous
                // play time, not only on a new day.
                user.GetResource("TangoGiftReceived").Count = 0;
            }

            // Adjust start session events
            string token = PlatformConstants.GetConfig<AdjustConfig>().SessionStartToken;
            Adjust.trackEvent(new AdjustEvent(token));
            
            // First Session for Day
            if ((user.Stats.LastPlayedDay == null) ||
                (!Util.ToPST(DateTime.UtcNow).Date.Equals(Util.ToPST(user.Stats.LastPlayedDay.Value).Date)))
            {
                this.LogEvent("firstSessionPlayerInfo", new Dictionary<string,object>()
                    {
                        {"level", user.Level.LevelNum.ToString()},
                        {"UserID", user.UserID},
                        {"levelBucket", this.getLevelBucket(user.Level.LevelNum)},
                        {"installWeek", this.GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d")},
                        {"payerStatus", user.Stats.PayerStatus.ToString()},
                        {"playerTenure",Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString()},
                        {"totalCredits", user.Credits.ToString()},
                        {"totalCreditsBucket", getCreditsBucket(user.Credits)},
                        {"pendingIncentives", user.PendingIncentives.Count.ToString()}
                    },
                    false, 0, true);

                // Milestone sends nothing, so this "retained_d<days>" name is only passed through.
                this.Milestone("retained_d" + Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString());

                if (user.Stats.PayerStatus)
                {
                    this.LogEvent("firstSessionPurchaseHistory",
                        new Dictionary<string, object>()
                        {
                            {"totalPurchased",user.Stats.SumPurchases.ToString()},
                            {"firstPurchasePrice",user.Stats.FirstPurchasePrice.ToString()},
                            {"totalTransactions", user.Stats.TotalTransactions.ToString()},
                            {"totalSpend", user.Stats.TotalSpend.ToString()}
                        },
                        false, 0, true);
                }
                // Stamped so that later sessions on the same ToPST date skip this block.
                user.Stats.LastPlayedDay = DateTime.UtcNow;
                
                // User just played for the first day today, increment Concurrent Day Played
                user.GetResource("Concurrent_Days_Played").Count++;

                // Grace days
                if (user.GetResource("ManagedGraceDays").Count > 0)
                {
                    user.GetResource("ManagedGraceDays").Count--;
                }
            }

            // Incremented on every new session, whether or not it is the first of the day.
            user.GetResource("RatingSessionDays").Count++;

            // Updated after all the gap calculations above, which need the previous value.
            user.Stats.LastPlayed = DateTime.UtcNow;

            // Reset Upper Band Controller
            if(GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBumpTime > 0)
            {
                string lastUpperBandBumpKey = "LastManagedUpperBandDailyBump";
                DateTime? lastUBBumpTime = user.GetDate(lastUpperBandBumpKey);
                // The first time it runs, this only stamps the time, so the earliest bump comes
                // one full interval later.
                if(!lastUBBumpTime.HasValue)
                {
                    user.SetDate(lastUpperBandBumpKey, DateTime.UtcNow);
                }
                else
                {
                    // The interval is in minutes: with 1440 and a last bump 25 hours ago, the next
                    // bump time has passed, so ManagedUpperBandDailyBump is added to
                    // SpinsSinceUpperBand once. Several missed intervals still add only one bump,
                    // because the stamp moves to now.
                    DateTime? nextDailyBumpTime = lastUBBumpTime.HasValue ? lastUBBumpTime.Value + TimeSpan.FromMinutes(GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBumpTime) : (DateTime?)null;
                    if(nextDailyBumpTime.HasValue && nextDailyBumpTime.Value < DateTime.UtcNow)
                    {
                        user.GetResource("SpinsSinceUpperBand").Count += GameConfig.Instance.ManagedGameConfig.ManagedUpperBandDailyBump;
                        user.SetDate(lastUpperBandBumpKey, DateTime.UtcNow);
                    }
                }
            }
        }
        else if (UserManager.Instance.UpdatedThisSession)
        {
            // A resumed session clears the flag before calling Updated, so each update is handled
            // once.
            UserManager.Instance.UpdatedThisSession = false;
            this.Updated();
        }
    }
    
    /// <summary>
    /// Logs whether the player is logged into Facebook; when logged in, it also logs the total
    /// friend count and how many of those friends have Installed set.
    /// </summary>
    public void SendSocialData()
    {
        if (FB.IsLoggedIn)
        {
            int friends = 0;
            int inCommon = 0;
            foreach (string friendId in UserManager.Instance.User.FBFriends.Keys)
            {
                if (UserManager.Instance.User.FBFriends[friendId].Installed)
                {
                    inCommon++;
                }
                friends++;
            }
            this.LogEvent("startSessionSocialData", new Dictionary<string, object>
                {
                    { "fbConnected", "true" },
                    { "fbFriends", friends.ToString() },
                    { "fbConnectedFriends", inCommon.ToString() }
                },
                false, 0, true);
        }
        else
        {
            this.LogEvent("startSessionSocialData", new Dictionary<string, object>
                {
                    { "fbConnected", "false" }
                },
                false, 0, true);
        }
    }

    /// <summary>
    /// Prefers the registered email and falls back to the Facebook user's email; it returns an
    /// empty string when neither exists.
    /// </summary>
    public string GetNetworkId()
    {
        var user = UserManager.Instance.User;
        if (user != null &&!string.IsNullOrEmpty(user.Stats.RegisteredEmail))
        {
            return user.Stats.RegisteredEmail;
        }

        var fbUser = FacebookManager.Instance.LocalUser;
        if (fbUser != null && !string.IsNullOrEmpty(fbUser.Email))
        {
            return fbUser.Email;
        }

        return string.Empty;
    }
    /// <summary>
    /// Fills the given dictionary with user properties and returns the same instance. Nothing is
    /// added when the user load failed. Keys are written in order, so the session-start snapshot
    /// and then the social stats override any earlier key with the same name.
    /// </summary>
    public Dictionary<string, object> AppendSegmentationStats(Dictionary<string, object> original)
    {
        // Do not append things if data has not been loaded
        if (!UserManager.Instance.LoadFailed)
        {
            // If there are experiments, append them
            List<string> names = UserManager.Instance.GetAllExperimentNames();
            foreach (string name in names)
            {
                // One "Experiment_<name>" property per experiment, holding the value returned for
                // that experiment.
                original["Experiment_" + name] = UserManager.Instance.GetExperiment(name).ToString();
            }
            
            // If there is a user, append these stats
            User user = UserManager.Instance.User;
            if (user!= null)
            {
                // Append user stats
                original["totalCredits"] = user.Credits.ToString();              
                original["totalCreditsBucket"] = this.getCreditsBucket(user.Credits);
                original["level"] = user.Level.LevelNum.ToString();
                original["levelBucket"] = this.getLevelBucket(user.Level.LevelNum);
                original["payerStatus"] = user.Stats.PayerStatus.ToString();
                original["fbStatus"] = user.IsFBUser.ToString();
                original["managedResultMode"] = user.ResultMode.ToString();
                original["GameConfigVersion"] = GameConfig.Instance.ManagedGameConfig.ConfigVersion.ToString();
                original["BundleConfigVersion"] = user.LastBundleConfig.ConfigVersion.ToString();
                original["RemoteConfigVersion"] = RemoteConfig.LastLoadedVersion;
                original["legacyUserId"] = (user.LegacyUserId != null ? user.LegacyUserId : string.Empty);
                original["registeredEmail"] = user.Stats.RegisteredEmail;

                var totalSpend = user.Stats.TotalSpend;
				original["totalSpend"] = totalSpend.ToString();
				// Sets the high-roller flag when total spend reaches 4999 or summed purchase
				// amounts reach 29995000; this method only ever sets it to true, so the flag
				// sticks once earned.
				if (totalSpend >= 4999 || user.Stats.SumPurchases >= 29995000)
				{
					user.Stats.IsHighRoller = true;
				}
				original["highRoller"] = user.Stats.IsHighRoller;

                var vipTier = VIPUserEx.CalculateVIPTier(user);
                original["vipTier"] = vipTier;
            }
            
            FBUser fbUser = FacebookManager.Instance.LocalUser;
            if (fbUser!= null)
            {
                // Append FB stats
                if (!String.IsNullOrEmpty(fbUser.Id))
                {
                    original["fbID"] = fbUser.Id;
                }
                if (!String.IsNullOrEmpty(fbUser.Gender))
                {
                    original["fbGender"] = fbUser.Gender;
                }
                if (!String.IsNullOrEmpty(fbUser.AgeRange))
                {
                    original["fbAge"] = fbUser.AgeRange;
                }
                
                if (!String.IsNullOrEmpty(fbUser.Email))
                {
                    original["fbEmail"] = fbUser.Email;
                }
            }

            var networkId = this.GetNetworkId();
            if (!string.IsNullOrEmpty(networkId))
            {
                original["networkId"] = networkId;
            }

            // Added even without a user, so every event that gets this far carries the game code.
            original["gameCode"] = PlatformConstants.APP_PREFIX;

            if (sessionStartStats != null)
            {
                foreach (var key in this.sessionStartStats.Keys)
                {
                    original[key] = this.sessionStartStats[key];
                }
            }

            if (socialStats != null)
            {
                foreach (var key in this.socialStats.Keys)
                {
                    original[key] = this.socialStats[key];
                }
            }
            
        }
        return original;
    }

    /// <summary>
    /// Replaces the snapshot with a fresh dictionary read from the current user; it needs
    /// InstallDate set, because it reads .Value from it.
    /// </summary>
    public void SetSessionStartStats()
    {
        User user = UserManager.Instance.User;

        this.sessionStartStats = new Dictionary<string, object>();
        sessionStartStats["sessionStartTotalCredits"] = user.Credits.ToString();
        sessionStartStats["sessionStartTotalCreditsBucket"] = getCreditsBucket(user.Credits);
        sessionStartStats["sessionStartLevel"] = user.Level.LevelNum.ToString();
        sessionStartStats["UserID"] = user.UserID;
        sessionStartStats["sessionStartLevelBucket"] = this.getLevelBucket(user.Level.LevelNum);
        sessionStartStats["installWeek"] = this.GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d");
        sessionStartStats["installDate"] = Util.ToPST(user.Stats.InstallDate).Value.ToString("MM/dd/yyyy");
        sessionStartStats["sessionStartPayerStatus"] = user.Stats.PayerStatus.ToString();
        sessionStartStats["playerTenure"] = Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString();
        // The platform is written as a fixed string, whatever device this runs on.
        sessionStartStats["platform"] = "Android";
    }

    /// <summary>
    /// Stores the caller's dictionary itself, not a copy, so later changes the caller makes show up
    /// in every following event.
    /// </summary>
    public void SetSocialStats(Dictionary<string, object> data)
    {
        this.socialStats = data;
    }

    /// <summary>
    /// Returns a new dictionary each call, so callers can pass it to LogEvent without it already
    /// holding "sum".
    /// </summary>
    public Dictionary<string, object> BuildPlayerStateStats()
    {
        User user = UserManager.Instance.User;

        return new Dictionary<string, object>()
        {
            {"level", user.Level.LevelNum.ToString()},
            {"levelBucket", this.getLevelBucket(user.Level.LevelNum)},
            {"installWeek", this.GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d")},
            {"payerStatus", user.Stats.PayerStatus.ToString()},
            {"playerTenure", Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays).ToString()},
            {"totalCredits", user.Credits.ToString()},
            {"totalCreditsBucket", getCreditsBucket(user.Credits)}
        };
    }

    /// <summary>
    /// Logs one event per experiment, named "Experiment_&lt;name&gt;_&lt;value&gt;", once per
    /// process because sentThisSession is never cleared here.
    /// </summary>
    public void SendExperimentStats()
    {
        if (!sentThisSession)
        {
            sentThisSession = true;
            List<String> names = UserManager.Instance.GetAllExperimentNames();

            foreach (string name in names)
            {
                this.LogEvent(
                    "Experiment_" + name + "_" + UserManager.Instance.GetExperiment(name), 
                    new Dictionary<string, object>() { { "ExperimentHash", UserManager.Instance.User.UserID.GetHashCode().ToString() } }, false, 0, true);
            }
        }
    }

    /// <summary>
    /// Updates the user's purchase totals and logs a "purchase" event. The first purchase also
    /// records payer status, price, level and, when the install date is known, tenure in whole
    /// days. The price is divided by 100 before it is added to TotalSpend and passed as the event's
    /// sum: a price of 499 adds 4.99.
    /// </summary>
    public void TrackPurchase(double amount, double price, string trackingSource)
    {
        User user = UserManager.Instance.User;

        // Set the time of the first purchase
        if (!user.Stats.PayerStatus)
        {
            user.Stats.PayerStatus = true;
            user.Stats.FirstPurchasePrice = price;
            user.Stats.FirstPurchaseLevel = user.Level.LevelNum;
            if (user.Stats.InstallDate != null)
            {
                user.Stats.FirstPurchaseTenure = (int)Math.Floor((DateTime.UtcNow - user.Stats.InstallDate.Value).TotalDays);
            }
        }

        // Log event
        // ------------------
        user.Stats.TotalTransactions++;
        user.Stats.TotalSpend += (price / 100.0);
        user.Stats.SumPurchases += amount;

        // The first-transaction fields are included only when both have values; a first purchase
        // made before InstallDate was set leaves tenure null and takes the shorter event.
        if (user.Stats.FirstPurchaseLevel != null && user.Stats.FirstPurchaseTenure != null)
        {
              this.LogEvent("purchase", 
                new Dictionary<string,object>()
                {
                    {"level", user.Level.LevelNum.ToString()},
                    { "transactionNumber", user.Stats.TotalTransactions.ToString() },
                    { "timeSinceLastTransaction", (user.Stats.LastPurchase == null ? "null" : ((DateTime.UtcNow - user.Stats.LastPurchase.Value).TotalDays).ToString()) },
                    { "purchaseAmount", amount.ToString() },
                    { "purchasePrice", price.ToString() },
                    { "firstTxnLevel", user.Stats.FirstPurchaseLevel.ToString() },
                    { "firstTxnTenure", user.Stats.FirstPurchaseTenure.ToString() },
                    { "creditsBeforePurchase", getCreditsBucket(user.Credits - amount)},
                    {"userID", user.UserID },
                    {"source", trackingSource}
                }, false, 0, false, price / 100.0);
        }
        else
        {
            this.LogEvent("purchase", 
                new Dictionary<string,object>()
                {        
                    {"level", user.Level.LevelNum.ToString()},
                    { "transactionNumber", user.Stats.TotalTransactions.ToString() },
                    { "timeSinceLastTransaction", (user.Stats.LastPurchase == null ? "null" : ((DateTime.UtcNow - user.Stats.LastPurchase.Value).TotalDays).ToString()) },
                    { "purchaseAmount", amount.ToString() },
                    { "purchasePrice", price.ToString() },
                    { "creditsBeforePurchase", getCreditsBucket(user.Credits - amount)},
                    {"userID", user.UserID },
                    {"source", trackingSource}
                }, false, 0, false, price / 100.0);
        }
        
        // Update last purchase
        // ------------------
        user.Stats.LastPurchase = DateTime.UtcNow;

        // A negative grace-day count is raised to zero first, so the configured grace days are
        // added to a non-negative base.
        if (UserManager.Instance.User.GetResource("ManagedGraceDays").Count <= 0)
        {
            UserManager.Instance.User.GetResource("ManagedGraceDays").Count = 0;
        }
       
        UserManager.Instance.User.GetResource("ManagedGraceDays").Count += GameConfig.Instance.ManagedGameConfig.ManagedGraceDays;
    }

    /// <summary>
    /// Logs the verification outcome as purchase_verified, purchase_invalid or purchase_unsure.
    /// Only a Real result gets revenue, which is what triggers the Adjust, Amplitude-revenue and
    /// Facebook purchase calls at the end.
    /// </summary>
    public void TrackPurchaseVerification(string id, double amount, double price, double vipPoints, PurchaseVerificationResult result, string trackingSource)
    {
        User user = UserManager.Instance.User;

        string eventName;
        long revenue = 0;
        switch (result)
        {
            case PurchaseVerificationResult.Real:
                eventName = "purchase_verified";
                // Casting truncates toward zero: a price of 499.9 gives revenue 499, later
                // reported as 4.99.
                revenue = (long) price;
                break;
            case PurchaseVerificationResult.Fake:
                eventName = "purchase_invalid";
                break;
            default:
                eventName = "purchase_unsure";
                break;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>
        {
            { "level", user.Level.LevelNum.ToString() },
            { "machine", string.IsNullOrEmpty(UserManager.Instance.LastMachineSpunInSession) ? "before_spin" : UserManager.Instance.LastMachineSpunInSession },
            { "transactionNumber", user.Stats.TotalTransactions.ToString() },
            { "purchaseAmount", amount.ToString() },
            { "purchasePrice", price.ToString() },
            { "creditsBeforePurchase", getCreditsBucket(user.Credits - amount) },
            { "userID", user.UserID },
            { "source", trackingSource}
        };
        
        if (user.Stats.FirstPurchaseLevel.HasValue && user.Stats.FirstPurchaseTenure.HasValue)
        {
            parameters["firstTxnLevel"] = user.Stats.FirstPurchaseLevel.ToString();
            parameters["firstTxnTenure"] = user.Stats.FirstPurchaseTenure.ToString();
        }
        
        int vipTier = VIPUserEx.CalculateVIPTier(user);
        // Stored before the clamping below, so the event carries the raw tier while the lookup
        // uses a clamped index.
        parameters["vipTier"] = vipTier;

        VIPConfig vipConfig = PlatformConstants.GetConfig<VIPConfig>();
        // Clamps the tier into the config's range for indexing: with 5 tiers, a computed tier of 7
        // reads index 4, and -1 reads index 0.
        if (vipTier < 0)
        {
            vipTier = 0;
        }
        else if (vipConfig != null && vipTier >= vipConfig.Tiers.Length)
        {
            vipTier = vipConfig.Tiers.Length - 1;
        }

        // Without a VIP config, vip_boost is sent as null.
        VIPTier activeTier = vipConfig == null ? null : vipConfig.Tiers[vipTier];
        if(activeTier != null)
            parameters["vip_boost"] = activeTier.CreditBonusPercent;
        else
            parameters["vip_boost"] = null;

        parameters["vip_points"] = vipPoints;

        // Both sale fields are present on every event: they hold values only when a SaleManager
        // exists and has an active sale, and null otherwise.
        if (SaleManager.Instance != null)
        {
            Sale activeSale = SaleManager.Instance.ActiveSale;
            if (activeSale != null)
            {
                parameters["sale_time_remaining"] = SaleManager.Instance.CalculateTimeRemaining(activeSale);
                parameters["sale_duration"] = activeSale.Duration;
            }
            else
            {
                parameters["sale_time_remaining"] = null;
                parameters["sale_duration"] = null;
            }
        }
        else
        {
            parameters["sale_time_remaining"] = null;
            parameters["sale_duration"] = null;
        }
        
        // Sent with the primary flag and a sum of price divided by 100, whatever the outcome;
        // revenue is passed through LogEvent's CLV argument.
        LogEvent(eventName, parameters, false, revenue, true, price / 100.0);
        
        if (revenue > 0)
        {
            // Adjust revenue tracking
            AdjustEvent eventToken = new AdjustEvent(PlatformConstants.GetConfig<AdjustConfig>().PurchaseToken);
            // Revenue is divided by 100 before reporting, so 499 becomes 4.99 USD.
            eventToken.setRevenue(revenue / 100.0, "USD");
            Adjust.trackEvent(eventToken);

            // Track first spend
            AdjustEvent firstSpendToken = new AdjustEvent(PlatformConstants.GetConfig<AdjustConfig>().FirstPurchaseToken);
            Adjust.trackEvent(firstSpendToken);

            // Track revenue with amplitude
            RocketAmplitude.Instance.logRevenue(id, 1, revenue / 100.0);
            
            FB.LogPurchase((float)(revenue / 100.0));
        }
    }

    #endregion

    /// <summary>
    /// Labels a level as "1-3", "4-9", or a decade from 10 upward: 27 gives 27/10 = 2, so "20-29",
    /// and 10 gives "10-19". Levels at or below 3, zero and negatives included, fall into "1-3".
    /// </summary>
    public string getLevelBucket(int level)
    {
        if (level <= 3)
        {
            return "1-3";
        }
        else if (level <= 9)
        {
            return "4-9";
        }
        else
        {
            var tierBucket = level / 10;
            var start = tierBucket * 10;
            var end = start + 9;
            return start + "-" + end;
        }
    }

    /// <summary>
    /// Upper bounds are inclusive and checked in ascending order, so 250 gives "0-250", 250.5 gives
    /// "251-1000", and anything above 5000000 gives "5000000+".
    /// </summary>
    public string getCreditsBucket(double credits)
    {
        if (credits <= 250)
        {
            return "0-250";
        }
        if (credits <= 1000)
        {
            return "251-1000";
        }
        if (credits <= 5000)
        {
            return "1001-5000";
        }
        if (credits <= 10000)
        {
            return "5001-10000";
        }
        if (credits <= 50000)
        {
            return "10001-50000";
        }
		if (credits <= 300000)
        {
            return "50001-300000";
        }
		if (credits <= 1000000)
        {
            return "300001-1000000";
        }
		if (credits <= 5000000)
        {
            return "1000001-5000000";
        }
        
        return "5000000+";
    }

    /// <summary>
    /// Same scheme as getCreditsBucket with finer steps between 10000 and 300000: 30000 gives
    /// "25001-50000" here but "10001-50000" there.
    /// </summary>
    public string getCreditsBucketForBets(double credits)
    {
        if (credits <= 250)
        {
            return "0-250";
        }
        if (credits <= 1000)
        {
            return "251-1000";
        }
        if (credits <= 5000)
        {
            return "1001-5000";
        }
        if (credits <= 10000)
        {
            return "5001-10000";
        }
        if (credits <= 25000)
        {
            return "10001-25000";
        }
        if (credits <= 50000)
        {
            return "25001-50000";
        }
        if (credits <= 100000)
        {
            return "50001-100000";
        }
        if (credits <= 300000)
        {
            return "100001-300000";
        }
        if (credits <= 1000000)
        {
            return "300001-1000000";
        }
        if (credits <= 5000000)
        {
            return "1000001-5000000";
        }

        return "5000000+";
    }

    public void Updated()
    {
    }

    #region Private Functions

    /// <summary>
    /// Creates Stats if it is missing, stamps the install time, logs "install" and an initial
    /// "levelUp", and turns on FTUE tracking for this process.
    /// </summary>
    private void NewInstall()
    {
        User user = UserManager.Instance.User;
        if (user.Stats == null)
        {
            user.Stats = new Stats();
        }
        user.Stats.InstallDate = DateTime.UtcNow;

        this.LogEvent("install", new Dictionary<string,object>
            {
                {"installWeek", GetWeekOf(Util.ToPST(user.Stats.InstallDate).Value.Date).ToString("d")},
                {"installDay",Util.ToPST(user.Stats.InstallDate).Value.Date.ToString("d")}
            },
            false, 0, true);

        // Turned on between the two events; neither event triggers an FTUE method, so this order
        // has no effect on what they record.
        this.TrackFTUE = true;

        Instance.LogEvent("levelUp", 
            new Dictionary<string,object>() 
            { 
                {"level",user.Level.LevelNum.ToString()} 
            }, true, 0, primary: true);
    }
    
    /// <summary>
    /// Steps back one day at a time until it reaches a Monday, keeping the time of day: a Monday
    /// returns itself, and a Sunday goes back six days.
    /// </summary>
    private DateTime GetWeekOf(DateTime date)
    {
        DateTime monday = date;
        while (monday.DayOfWeek != DayOfWeek.Monday)
        {
            monday -= TimeSpan.FromDays(1);
        }
        return monday;
    }
    #endregion

    #region Session Handling

    /// <summary>
    /// Stamps the possible end of the session, saves the user, and ends the Amplitude session;
    /// SessionStart later compares its time against this stamp.
    /// </summary>
    public void SessionEnd()
    {
        UserManager.Instance.User.Stats.LastPossibleSessionEnd = DateTime.UtcNow;
        Debug.Log("Session ended at: " + UserManager.Instance.User.Stats.LastPossibleSessionEnd);
        UserManager.Instance.Save(true);
        RocketAmplitude.Instance.endSession(); 
    }

    /// <summary>
    /// Sends the accumulated session totals (bets, credit inflow and outflow per source, net flow
    /// per source, wheel spins and VIP points) and then clears them and marks them flushed.
    /// SessionStart calls it only when the previous session has not been flushed.
    /// </summary>
    public void SendSessionEndData()
    {
        User user = UserManager.Instance.User;

        // With no bets there is no average to report, which also avoids dividing by BetCount when
        // it is zero; the counters are still reset below.
        if (user.Stats.BetCount > 0)
        {
            this.LogEvent("spins",
                new Dictionary<string, object>()
                {
                    {"avgBetAmount", (user.Stats.SumBets / user.Stats.BetCount).ToString()},
                    {"playerLevel", user.Level.LevelNum.ToString()}
                }, false, 0, true, sum: user.Stats.BetCount);
        }
        
        user.Stats.SpinCount = 0;
        user.Stats.SumBets = user.Stats.BetCount = 0;
                
        List<string> allSources = new List<string>();
        foreach (string source in user.Stats.CreditInflow.Keys)
        {
            string currentSource = source;
            // A source whose name matches a bundle in the last bundle config is treated as a
            // machine and reported with its level; any other source is reported without one.
            BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == currentSource);
            if (bundle != null)
            {
                this.LogEvent("economyCreditInflow",
                    new Dictionary<string,object>
                    {
                        {"source", currentSource},
                        {"machineLevel", bundle.Level}
                    }, false, 0, true, user.Stats.CreditInflow[currentSource]);
            }
            else
            {
                this.LogEvent("economyCreditInflow",
                    new Dictionary<string,object>
                    {
                        {"source", currentSource}
                    }, false, 0, true, user.Stats.CreditInflow[currentSource]);
            }

            // Collects each source once across inflow and outflow, so the net-flow loop below
            // covers sources that appear on only one side.
            if (!allSources.Contains(currentSource))
            {
                allSources.Add(currentSource);
            }
        }
        foreach (string source in user.Stats.CreditOutflow.Keys)
        {
            string currentSource = source;
            BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == currentSource);
            if (bundle != null)
            {
                this.LogEvent("economyCreditOutflow",
                    new Dictionary<string,object>
                    {
                        {"source", currentSource},
                        {"machineLevel", bundle.Level}
                    }, false, 0, true, user.Stats.CreditOutflow[currentSource]);
            }
            else
            {
                this.LogEvent("economyCreditOutflow",
                    new Dictionary<string,object>
                    {
                        {"source", currentSource}
                    }, false, 0, true, user.Stats.CreditOutflow[currentSource]);
            }

            if (!allSources.Contains(currentSource))
            {
                allSources.Add(currentSource);
            }
        }

        foreach (string source in allSources)
        {
            string currentSource = source;
            // Net flow is inflow minus outflow: 500 in and 800 out on one source give a quantity
            // of -300, and a source with only outflow gives a negative quantity.
            double quantity = 0;
            if (user.Stats.CreditInflow.ContainsKey(currentSource))
            {
                quantity += user.Stats.CreditInflow[currentSource];
            }
            if (user.Stats.CreditOutflow.ContainsKey(currentSource))
            {
                quantity -= user.Stats.CreditOutflow[currentSource];
            }

            BundleDescription bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == currentSource);
            if (bundle != null)
            {
            this.LogEvent("economyCreditFlow",
                new Dictionary<string, object>
                  {
                    {"source", currentSource},
                    {"machineLevel", bundle.Level},
                      {"quantity", quantity.ToString()},
                      {"playerLevel",user.Level.LevelNum.ToString()}
                  }, false, 0, false);
            }
            else
            {
                this.LogEvent("economyCreditFlow",
                    new Dictionary<string, object>
                    {
                        {"source", currentSource},
                        {"quantity", quantity.ToString()},
                        {"playerLevel", user.Level.LevelNum.ToString()}
                    }, false, 0, false);
            }
        }

        foreach (string source in user.Stats.WheelSpinInflow.Keys)
        {
            this.LogEvent("economyWheelSpinInflow",
                new Dictionary<string, object>
                    {
                        {"source", source}
                    }, false, 0, true, user.Stats.WheelSpinInflow[source]);
        }
        
        if (user.Stats.WheelSpinCount > 0)
        {
            this.LogEvent("wheelSpin",
                new Dictionary<string, object>
                {
                    {"sessionSpins", user.Stats.WheelSpinCount}
                });
            // Cleared here directly, because no Clear call below covers the wheel spin count.
            user.Stats.WheelSpinCount = 0;
        }

        foreach (string source in user.Stats.VIPPointInflow.Keys)
        {
            this.LogEvent("economyVIPPointInflow",
                new Dictionary<string, object>
                    {
                        {"source", source}
                    }, false, 0, true, user.Stats.VIPPointInflow[source]);
        }


        // Flagged and cleared before saving, so the saved user does not resend these totals if the
        // next session starts before another flush.
        user.Stats.SessionDataFlushed = true;
        user.Stats.CreditInflow.Clear();
        user.Stats.CreditOutflow.Clear();
        user.Stats.WheelSpinInflow.Clear();
        user.Stats.VIPPointInflow.Clear();
        UserManager.Instance.Save(true);
    }

    #endregion

    #region Heartbeat

    /// <summary>
    /// Adds count to the running total for the stat's key. Inflow and outflow also go into the
    /// user's Stats, which SendSessionEndData flushes later. Two Spins calls of 1 for source M1
    /// leave "Spins_M1" at 2, while two BigWin calls from different sources both add to "BigWin".
    /// </summary>
    public void AppendHeartbeatStatsData(string statName, string sourceName, double count)
    {
        string key = string.Empty;
        switch (statName)
        {
            case StatsManager.HEARTBEAT_INFLOW:
                UserManager.Instance.User.Stats.TrackInflow(sourceName, count);
                key = statName + "_" + sourceName;
                break;
            case StatsManager.HEARTBEAT_OUTFLOW:
                UserManager.Instance.User.Stats.TrackOutflow(sourceName, count);
                key = statName + "_" + sourceName;
                break;
            case StatsManager.HEARTBEAT_SPINS:
            case StatsManager.HEARTBEAT_BONUS:
            case StatsManager.HEARTBEAT_FREESPINS:
                key = statName + "_" + sourceName;
                break;
            case StatsManager.HEARTBEAT_BIGWIN:
            case StatsManager.HEARTBEAT_MEGAWIN:
            case StatsManager.HEARTBEAT_EPICWIN:
            case StatsManager.HEARTBEAT_FIVEOFAKIND:
                key = statName;
                break;
        }
        if (!gameplayHeartbeatStats.ContainsKey(key))
        {
            gameplayHeartbeatStats[key] = count;
        }
        else
        {
            gameplayHeartbeatStats[key] += count;
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so a caller must finish reading it before
    /// ClearGameplayHeartbeatStatsData empties it.
    /// </summary>
    public Dictionary<string, double> GetGameplayHeartbeatStatsData()
    {
        return gameplayHeartbeatStats;
    }

    public void ClearGameplayHeartbeatStatsData()
    {
        gameplayHeartbeatStats.Clear();
    }

    /// <summary>
    /// Serialises one spin into a JSON string with MiniJSON and appends it to the spin buffer.
    /// </summary>
    public void AppendSpinStatsData(double spinNumber, double machineSpinNumber, double winMultiplier, string type, string machine, string seed, double timestamp, double bet)
    {
        Dictionary<string, object> spinStats = new Dictionary<string, object>();
        spinStats["SpinNumber"] = spinNumber;
        spinStats["MachineSpinNumber"] = machineSpinNumber;
        spinStats["WinMultiplier"] = winMultiplier;
        spinStats["Type"] = type;
        spinStats["Machine"] = machine;
        spinStats["Seed"] = seed;
        spinStats["Timestamp"] = timestamp;
        spinStats["Bet"] = bet;

        string serializedSpinStats = MiniJSON.Json.Serialize(spinStats);

        // The key is the current entry count, so keys run "0", "1", "2"… from the last clear;
        // clearing the buffer restarts numbering at "0".
        string key = spinHeartbeatStats.Count.ToString();
        spinHeartbeatStats[key] = serializedSpinStats;
    }

    /// <summary>
    /// Returns the live buffer, not a copy; read it before ClearSpinHeartbeatStatsData is called.
    /// </summary>
    public Dictionary<string, string> GetSpinHeartbeatStatsData()
    {
        return spinHeartbeatStats;
    }

    public void ClearSpinHeartbeatStatsData()
    {
        spinHeartbeatStats.Clear();
    }

    #endregion

    #region Helper Functions

    public void ForceUpload()
    {
    }

    #endregion
}
