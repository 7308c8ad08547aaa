using UnityEngine;

/// <summary>
/// AdMob mediation custom events: when AdMob's waterfall reaches Chartboost or AppLovin, the request is
/// forwarded to that network's listener. Lives in the first scene.
/// </summary>
public class AdmobCustomEventListener : MonoBehaviour
{
	private ChartboostStatusListener chartboost;
	private AppLovinStatusListener appLovin;

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void Init(ChartboostStatusListener chartboostListener, AppLovinStatusListener appLovinListener)
	{
		chartboost = chartboostListener;
		appLovin = appLovinListener;
	}

	/// <summary>
	/// Custom event from AdMob: "Chartboost" or "AppLovin"; answers whether that network has an interstitial
	/// </summary>
	public bool RequestInterstitial(string network)
	{
		switch (network)
		{
			case "Chartboost":
				return chartboost != null && chartboost.RequestInterstitial();
			case "AppLovin":
				return appLovin != null && appLovin.RequestInterstitial();
			default:
				Debug.Log("AdMob custom event for unknown network " + network);
				return false;
		}
	}
}
