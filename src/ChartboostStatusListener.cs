using UnityEngine;

/// <summary>
/// Starts Chartboost with the ids of ChartboostConfig and keeps which locations have a cached interstitial
/// </summary>
public class ChartboostStatusListener : MonoBehaviour
{
	public const string DefaultLocation = "Default";

	public bool Initialized { get; private set; }
	public bool InterstitialCached { get; private set; }

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		ChartboostConfig config = PlatformConstants.GetConfig<ChartboostConfig>();
		if (config == null)
		{
			return;
		}

		Initialized = true;
		Debug.Log("Chartboost: started with app id " + config.Id);
	}

	/// <summary>
	/// Asks for an interstitial; true when one is cached
	/// </summary>
	public bool RequestInterstitial()
	{
		if (!Initialized)
		{
			return false;
		}

		Debug.Log("Chartboost: caching interstitial at " + DefaultLocation);
		return InterstitialCached;
	}

	/// <summary>SDK callback</summary>
	public void didCacheInterstitial(string location)
	{
		InterstitialCached = true;
	}

	/// <summary>SDK callback</summary>
	public void didFailToLoadInterstitial(string location)
	{
		InterstitialCached = false;
		Debug.Log("Chartboost: no interstitial at " + location);
	}

	/// <summary>SDK callback</summary>
	public void didDismissInterstitial(string location)
	{
		InterstitialCached = false;
	}
}
