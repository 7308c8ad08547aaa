// Stand-in for AppLovin (AppLovin ad SDK): logs each call; no ad is ever available, so a rewarded video asked for
// is answered, as the SDK does, by the event "LOADREWARDEDFAILED" sent to the listener object's onAppLovinEventReceived.
using UnityEngine;

public static class AppLovin
{
	static string listenerName;

	/// <summary>
	/// This stub drops the key, which the SDK uses.
	/// </summary>
	public static void SetSdkKey(string sdkKey)
	{
		Debug.Log("AppLovin: SDK key set");
	}

	public static void InitializeSdk()
	{
		Debug.Log("AppLovin: SDK initialized");
	}

	public static void SetUnityAdListener(string gameObjectToNotify)
	{
		listenerName = gameObjectToNotify;
	}

	public static void LoadRewardedInterstitial()
	{
		Debug.Log("AppLovin: rewarded video requested");
		GameObject listener = listenerName == null ? null : GameObject.Find(listenerName);
		if (listener != null)
		{
			listener.SendMessage("onAppLovinEventReceived", "LOADREWARDEDFAILED");
		}
	}

	public static void ShowRewardedInterstitial()
	{
		Debug.Log("AppLovin: rewarded video shown");
	}
}
