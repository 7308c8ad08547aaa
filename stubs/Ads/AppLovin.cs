// Stand-in for AppLovin (AppLovin ad SDK): logs each call; no ad is ever available.
using UnityEngine;

public static class AppLovin
{
	public static void SetSdkKey(string sdkKey)
	{
		Debug.Log("AppLovin: SDK key set");
	}

	public static void InitializeSdk()
	{
		Debug.Log("AppLovin: SDK initialized");
	}
}
