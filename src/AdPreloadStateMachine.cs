using UnityEngine;

/// <summary>
/// Asks the ad networks to preload interstitials so one is ready when a placement fires
/// </summary>
public class AdPreloadStateMachine
{
	public enum PreloadState
	{
		Idle,
		Loading,
		Ready,
		Failed
	}

	public AdPreloadStateMachine()
	{
		State = PreloadState.Idle;
		Preload();
	}

	public PreloadState State { get; private set; }

	/// <summary>
	/// True when an interstitial can be shown now
	/// </summary>
	public bool HasInterstitial
	{
		get { return State == PreloadState.Ready; }
	}

	/// <summary>
	/// Requests an interstitial from each network in turn until one has one
	/// </summary>
	public void Preload()
	{
		if (State == PreloadState.Loading || State == PreloadState.Ready)
		{
			return;
		}

		State = PreloadState.Loading;
		AdManager ads = AdManager.Instance;

		bool loaded = (ads.AppLovinListener != null && ads.AppLovinListener.RequestInterstitial())
			|| (ads.ChartboostListener != null && ads.ChartboostListener.RequestInterstitial())
			|| (ads.AdmobListener != null && ads.AdmobListener.RequestInterstitial());

		State = loaded ? PreloadState.Ready : PreloadState.Failed;

		if (!loaded)
		{
			Debug.Log("AdPreloadStateMachine: no interstitial could be preloaded");
		}
	}

	/// <summary>
	/// Called once the preloaded interstitial has been shown: the next one is requested
	/// </summary>
	public void OnInterstitialShown()
	{
		State = PreloadState.Idle;
		Preload();
	}
}
