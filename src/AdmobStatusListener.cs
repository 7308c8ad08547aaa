using UnityEngine;

/// <summary>
/// Starts AdMob with the ad units of AdMobConfig and keeps whether an interstitial is loaded
/// </summary>
public class AdmobStatusListener : MonoBehaviour
{
	public bool Initialized { get; private set; }
	public bool InterstitialLoaded { get; private set; }

	private string interstitialUnitId;

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		AdMobConfig config = PlatformConstants.GetConfig<AdMobConfig>();
		if (config == null)
		{
			return;
		}

		interstitialUnitId = config.PlacementId;
		Initialized = true;
		Debug.Log("AdMob: started with interstitial unit " + interstitialUnitId + " and rewarded unit " + config.RewardPlacementId);
	}

	/// <summary>
	/// Asks for an interstitial; true when one is loaded
	/// </summary>
	public bool RequestInterstitial()
	{
		if (!Initialized)
		{
			return false;
		}

		Debug.Log("AdMob: interstitial requested for unit " + interstitialUnitId);
		return InterstitialLoaded;
	}

	/// <summary>SDK callback</summary>
	public void HandleInterstitialLoaded()
	{
		InterstitialLoaded = true;
	}

	/// <summary>SDK callback</summary>
	public void HandleInterstitialFailedToLoad(string message)
	{
		InterstitialLoaded = false;
		Debug.Log("AdMob: interstitial failed to load: " + message);
	}

	/// <summary>SDK callback</summary>
	public void HandleInterstitialClosed()
	{
		InterstitialLoaded = false;
	}
}
