using UnityEngine;

/// <summary>
/// Receives the AppLovin SDK's ad events (sent by name to this object) and keeps what is loaded
/// </summary>
public class AppLovinStatusListener : MonoBehaviour
{
	public bool InterstitialLoaded { get; private set; }
	public bool RewardedVideoLoaded { get; private set; }

	/// <summary>Raised when the rewarded video shown is closed: true when its reward was approved (watched to the end)</summary>
	public event System.Action<bool> RewardedVideoHidden;

	private bool rewardApproved;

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
	/// SDK callback: "LOADEDINTER", "LOADINTERFAILED", "DISPLAYEDINTER", "HIDDENINTER", "LOADEDREWARDED", "LOADREWARDEDFAILED", "REWARDAPPROVEDINFO", "HIDDENREWARDED"
	/// </summary>
	public void onAppLovinEventReceived(string ev)
	{
		Debug.Log("AppLovin event: " + ev);

		if (ev.StartsWith("REWARDAPPROVEDINFO"))
		{
			rewardApproved = true;
		}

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
				RewardedVideoLoaded = false;
				break;
			case "HIDDENREWARDED":
				RewardedVideoLoaded = false;
				bool approved = rewardApproved;
				rewardApproved = false;
				if (RewardedVideoHidden != null)
				{
					RewardedVideoHidden(approved);
				}
				break;
		}
	}
}
