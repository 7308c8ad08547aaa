/*
 * A persistent Unity component keeps the device's Parse installation tagged with the user's push
 * experiment variant and game version. It also holds the list of pending push campaigns fetched
 * from the server. Awake sets the singleton, registers, fetches, and hooks incoming pushes so they
 * trigger a refetch and a log event; resuming the app also refetches. Each step that depends on
 * objects not yet available retries every second through a coroutine until they are.
 */
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;

public class PushHandler : MonoBehaviour
{
    public const string PUSH_EXPERIMENT = "PushNotifs";

    private void Awake()
    {
        // Survives scene loads so the push subscription and any running retry coroutines keep
        // going.
        DontDestroyOnLoad(gameObject);
        Instance = this;
        // The list must exist before FetchPendingPushData, whose success callback clears and
        // refills it.
        PendingPushData = new List<PushData>();
        UpdateRegistration();
        FetchPendingPushData();

        // Each push received while the app runs triggers a refetch and logs the device token and
        // experiment variant.
        ParsePush.ParsePushNotificationReceived += (sender, args) =>
        {
            Debug.Log("Received push notif! args: " + args.StringPayload);
            FetchPendingPushData();
            StatsManager.Instance.LogEvent("pushReceivedWhileActive",
                new Dictionary<string, object>
                {
                    {"token", ParseInstallation.CurrentInstallation.DeviceToken},
                    {"variant", UserManager.Instance.GetExperiment(PUSH_EXPERIMENT)}
                });
        };
    }

    /// <summary>
    /// Raised only after a successful fetch has replaced PendingPushData; a failed request or a
    /// non-success status does not raise it.
    /// </summary>
    public event System.Action OnPushDataReceived;

    private void OnApplicationPause(bool isPausing)
    {
        // The refetch happens only when isPausing is false, so the list is refreshed each time the
        // app returns to the foreground.
        if (!isPausing)
        {
            FetchPendingPushData();
        }
    }

    #region Public

    public static PushHandler Instance { get; private set; }

    public string DeviceToken { get { return ParseInstallation.CurrentInstallation.DeviceToken; } }

    public List<PushData> PendingPushData { get; private set; }

    #endregion

    #region Private

    /// <summary>
    /// Sets the badge both through the property and as a raw "badge" field, then saves without
    /// awaiting the task. Until an installation with a device token exists, it reschedules itself
    /// every second with no retry limit.
    /// </summary>
    private void ClearBadgeCounter()
    {
        if (ParseInstallation.CurrentInstallation != null && !string.IsNullOrEmpty(ParseInstallation.CurrentInstallation.DeviceToken))
        {
            ParseInstallation.CurrentInstallation.Badge = 0;
            ParseInstallation.CurrentInstallation["badge"] = 0;
            Debug.Log("Clearing badge counter...");
            ParseInstallation.CurrentInstallation.SaveAsync();
        }
        else
        {
            StartCoroutine(RetryBadgeCounter());
        }
    }

    private IEnumerator RetryBadgeCounter()
    {
        yield return new WaitForSeconds(1.0f);
        Debug.Log("Retrying ClearBadgeCounter...");
        ClearBadgeCounter();
    }

    private void UpdateRegistration()
    {
        // Needs both a device token and a logged-in user ID. Once both exist, it logs the
        // registration, writes experimentVariant and gameVersion onto the installation and saves
        // asynchronously. Otherwise it tries again a second later, repeating until the conditions
        // hold.
        if (ParseInstallation.CurrentInstallation != null
            && !string.IsNullOrEmpty(ParseInstallation.CurrentInstallation.DeviceToken)
            && UserManager.Instance.User != null && !string.IsNullOrEmpty(UserManager.Instance.User.UserID))
        {
            StatsManager.Instance.LogEvent("pushRegistered",
                new Dictionary<string, object>
                {
                    {"token", ParseInstallation.CurrentInstallation.DeviceToken},
                    {"variant", UserManager.Instance.GetExperiment(PUSH_EXPERIMENT)}
                });
            ParseInstallation.CurrentInstallation["experimentVariant"] = UserManager.Instance.GetExperiment(PUSH_EXPERIMENT);
            ParseInstallation.CurrentInstallation["gameVersion"] = PlatformConstants.GAME_VERSION;
            Debug.Log("Updating push registration / installation...");
            ParseInstallation.CurrentInstallation.SaveAsync();
        }
        else
        {
            StartCoroutine(RetryUpdateRegistration());
        }
    }

    private IEnumerator RetryUpdateRegistration()
    {
        yield return new WaitForSeconds(1.0f);
        Debug.Log("Retrying UpdateRegistration...");
        UpdateRegistration();
    }

    private void FetchPendingPushData()
    {
        // Without a request manager, this call hands off to a polling loop instead of sending
        // anything.
        if (PersistedLogicManager.Instance == null || PersistedLogicManager.Instance.RequestManager == null)
        {
            StartCoroutine(RetryFetchPendingPushData());
        }
        else
        {
            var reqManager = PersistedLogicManager.Instance.RequestManager;
            reqManager.SendRequest("getPushData",
                new Dictionary<string, object> {{"now", System.DateTime.UtcNow}}, 
                response => 
                {
                    if (response == null)
                    {
                        return;
                    }
                    
                    // A null response, a missing "response" key, any status other than "success",
                    // or a non-list results value all leave the existing list unchanged.
                    var status = response.ContainsKey("response") ? response["response"] as string : "no_response";
                    if (status != "success")
                    {
                        return;
                    }
                    
                    // A missing results key yields an empty list, which still clears
                    // PendingPushData and fires the event.
                    var results = response.ContainsKey("results") ? response["results"] as List<object> : new List<object>();
                    if (results == null)
                    {
                        return;
                    }

                    // The list is replaced, not merged, so entries from earlier fetches disappear.
                    PendingPushData.Clear();
                    foreach (var result in results)
                    {
                        // Entries that are not ParseObjects are skipped.
                        var serverData = result as ParseObject;
                        if (serverData != null)
                        {
                            // Missing fields get defaults: inactive, no reward, start and expiry
                            // both at fetch time, variant -1 (all groups), and any platform and
                            // version. Such a push therefore fails IsUserEligible.
                            PendingPushData.Add(new PushData(serverData.ObjectId,
                                serverData.ContainsKey("isActive") && serverData.Get<bool>("isActive"),
                                serverData.ContainsKey("rewardType") ? serverData.Get<string>("rewardType") : string.Empty,
                                serverData.ContainsKey("rewardAmount") ? serverData.Get<int>("rewardAmount") : 0,
                                serverData.ContainsKey("startsAt") ? serverData.Get<System.DateTime>("startsAt") : System.DateTime.UtcNow,
                                serverData.ContainsKey("expiresAt") ? serverData.Get<System.DateTime>("expiresAt") : System.DateTime.UtcNow,
                                serverData.ContainsKey("experimentVariant") ? serverData.Get<int>("experimentVariant") : -1,
                                serverData.ContainsKey("platform") ? serverData.Get<string>("platform") : string.Empty,
                                serverData.ContainsKey("gameVersion") ? serverData.Get<string>("gameVersion") : string.Empty));
                        }
                    }
                    if (OnPushDataReceived != null)
                    {
                        OnPushDataReceived();
                    }
                },
                e =>
                {
                    // Errors are only logged; no retry is scheduled.
                    Debug.LogError(e.ToString());
                });
        }
    }

    /// <summary>
    /// Unlike the other retry helpers, this one polls in a loop and calls FetchPendingPushData
    /// once, as soon as the manager appears, then stops. Each fetch that finds the manager missing
    /// starts its own loop, so several loops can run at once.
    /// </summary>
    private IEnumerator RetryFetchPendingPushData()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);
            Debug.Log("Retrying FetchPushData...");
            if (PersistedLogicManager.Instance != null && PersistedLogicManager.Instance.RequestManager != null)
            {
                FetchPendingPushData();
                break;
            }
        }
    }

    #endregion
}
