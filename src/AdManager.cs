/*
 * Lazily created singleton that starts the ad SDKs, builds the listener objects and the state
 * machines that ad placements go through, and forwards incentive-ad credit redemptions to its own
 * OnCreditsRedeemed event. All of this setup runs in the constructor on the first Instance access,
 * so it has happened before PreloadAds or TriggerAdHook can be called.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

public class AdManager
{

    public string LastSalePlacement = string.Empty;
    public AppLovinStatusListener AppLovinListener;
    public AdmobStatusListener AdmobListener;
    public ChartboostStatusListener ChartboostListener;
    public AdMediationStateMachine AdAndSaleStateMachine;
    public IncentAdManager IncentAdManager;
    /// <summary>
    /// Static, so a preload state machine made once survives across accesses; PreloadAds creates it
    /// only while it is still null.
    /// </summary>
    public static AdPreloadStateMachine AdPreloadStateMachine;

    static AdManager instance;

    public static AdManager Instance
    {
        get
        {
            // Created on the first access, which runs all the SDK and listener setup in the
            // constructor.
            if (instance == null) {
                instance = new AdManager();

            }
            return instance;
        }
    }

    private AdManager()
    {
        AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
        AppLovin.InitializeSdk ();
		bool IS_TEST = false;
        AppLovinListener = new GameObject("AppLovinStatusListener").AddComponent<AppLovinStatusListener>();
        ChartboostListener = new GameObject("ChartboostStatusListener").AddComponent<ChartboostStatusListener>();
        AdmobListener = new GameObject("AdmobListener").AddComponent<AdmobStatusListener>();
        IncentAdManager = new GameObject("IncentAdManager").AddComponent<IncentAdManager>();
        IncentAdManager.OnCreditsRedeemed += OnIncentCreditsRedeemed;
		// Hook ADMob custom event listener
        AdmobCustomEventListener acel = GameObject.FindObjectOfType<AdmobCustomEventListener>();
        acel.Init(ChartboostListener, AppLovinListener);

        AdAndSaleStateMachine = new AdMediationStateMachine();
    }

    public void PreloadAds()
    {
        // Preloading is skipped while the AdsDisabled experiment is non-zero, and a second call
        // never replaces an existing machine.
        if (UserManager.Instance.GetExperiment("AdsDisabled") == 0 &&
            AdPreloadStateMachine == null)
        {
            AdPreloadStateMachine = new AdPreloadStateMachine();
        }
	    if(UserManager.Instance.GetExperiment("WatchToEarn3") != 0)
	    {
		    IncentAdManager.Load();
	    }
    }

    private void OnIncentCreditsRedeemed(float amount)
    {
        if (OnCreditsRedeemed != null)
        {
            OnCreditsRedeemed(amount);
        }
    }

    public event Action<float> OnCreditsRedeemed;

    public bool LoadedLobbyOnce = false;

    public void TriggerAdHook(string name, bool blockable = true)
    {
        // Non-blockable hooks skip the tournament check; blockable ones are dropped while a
        // tournament runs.
        if (blockable && PersistedLogicManager.Instance.TournamentManger.IsTournamentRunning())
        {
            Debug.Log("Blocked ad due to tournament");
            return;
        }
        // The user is saved before the placement is handed to the mediation state machine.
        UserManager.Instance.Save(true);



		AdAndSaleStateMachine.TriggerPlacement(name);
    }

    private string lastRequestAdHook;
    public bool WaitingForPostBonusAd = false;
	
	public void LogEvent(string eventName, string source)
	{
		// A null or empty source logs the event with an empty parameter dictionary rather than a
		// "source" entry.
		if (string.IsNullOrEmpty(source))
		{
			StatsManager.Instance.LogEvent(eventName, new Dictionary<string, object>());
		}
		else
		{
			StatsManager.Instance.LogEvent(eventName, new Dictionary<string, object> { { "source", source }});
		}
	}

}
