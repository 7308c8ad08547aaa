using UnityEngine;

/// <summary>
/// Receives the AppLovin SDK's ad events (sent by name to this object) and keeps what is loaded
/// </summary>
public class AppLovinStatusListener : MonoBehaviour
{
	public bool InterstitialLoaded { get; private set; }
	public bool RewardedVideoLoaded { get; private set; }

	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
		AppLovin.SetUnityAdListener(gameObject.name);
	}

	/// <summary>
	/// Asks for an interstitial; true when one is ready
	/// </summary>
	public bool RequestInterstitial()
	{
		if (!Util.HasApplovin())
		{
			return false;
		}

		Debug.Log("AppLovin: interstitial requested");
		return InterstitialLoaded;
	}

	/// <summary>
	/// SDK callback: "LOADEDINTER", "LOADINTERFAILED", "DISPLAYEDINTER", "HIDDENINTER", "LOADEDREWARDED", "LOADREWARDEDFAILED", "HIDDENREWARDED"
	/// </summary>
	public void onAppLovinEventReceived(string ev)
	{
		Debug.Log("AppLovin event: " + ev);

		switch (ev)
		{
			case "LOADEDINTER":
				InterstitialLoaded = true;
				break;
			case "LOADINTERFAILED":
			case "DISPLAYEDINTER":
			case "HIDDENINTER":
				InterstitialLoaded = false;
				break;
			case "LOADEDREWARDED":
				RewardedVideoLoaded = true;
				break;
			case "LOADREWARDEDFAILED":
			case "HIDDENREWARDED":
				RewardedVideoLoaded = false;
				break;
		}
	}
}
