using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Downloads the bundles of remote machines into the bundle cache in the background, unlocked machines
/// first, so they open without waiting. Machines shipped in Resources need nothing.
/// </summary>
public class AssetBundleManager
{
	public const string RemoteLoadType = "Remote";

	/// <summary>Failed downloads of one machine after which it is no longer tried this session</summary>
	private const int MaxAttempts = 3;

	private static AssetBundleManager instance;

	/// <summary>Raised when a machine bundle could not be downloaded</summary>
	public event Action OnLoadError;

	/// <summary>Set when a download failed, after the lobby was told (its handler clears the one before); a card awaiting a download stops at it</summary>
	public bool PromotedDownloadFailure;

	private readonly List<BundleDescription> queue = new List<BundleDescription>();
	private readonly Dictionary<string, int> failedAttempts = new Dictionary<string, int>();
	private BundleDescription downloading;
	private WWW downloadWWW;

	private AssetBundleManager()
	{
	}

	#region Singleton

	public static AssetBundleManager Instance
	{
		get
		{
			return instance ?? (instance = new AssetBundleManager());
		}
	}

	#endregion Singleton

	public static string GetBundleUrl(BundleDescription bundle)
	{
		return RemoteAssetManager.GetBundleUrl(bundle);
	}

	private static BundleDescription FindBundle(string machineName)
	{
		User user = UserManager.Instance.User;
		if (user == null || user.LastBundleConfig == null || user.LastBundleConfig.Bundles == null)
		{
			return null;
		}

		return user.LastBundleConfig.Bundles.Find(b => b.Name == machineName);
	}

	private static bool IsRemote(BundleDescription bundle)
	{
		return bundle != null && bundle.LoadType == RemoteLoadType;
	}

	private static bool IsCached(BundleDescription bundle)
	{
		return Caching.IsVersionCached(GetBundleUrl(bundle), bundle.Version);
	}

	#region Queries

	/// <summary>
	/// True when the machine can be opened without downloading: shipped in Resources, or its bundle is cached
	/// </summary>
	public bool IsMachineLoaded(string machineName)
	{
		BundleDescription bundle = FindBundle(machineName);
		return !IsRemote(bundle) || IsCached(bundle);
	}

	/// <summary>
	/// Download progress of the machine, 0 to 1
	/// </summary>
	public float GetProgress(string machineName)
	{
		if (IsMachineLoaded(machineName))
		{
			return 1f;
		}

		if (downloading != null && downloading.Name == machineName && downloadWWW != null)
		{
			return downloadWWW.progress;
		}

		return 0f;
	}

	/// <summary>
	/// True while the machine is being downloaded in the background
	/// </summary>
	public bool IsDownloading(string machineName)
	{
		return downloading != null && downloading.Name == machineName;
	}

	#endregion Queries

	#region Downloads

	/// <summary>
	/// Rebuilds the download queue from the player's bundle config: remote machines not yet cached,
	/// those the player's level unlocks first
	/// </summary>
	public void RefreshBundleConfig()
	{
		queue.Clear();

		User user = UserManager.Instance.User;
		if (user == null || user.LastBundleConfig == null || user.LastBundleConfig.Bundles == null)
		{
			return;
		}

		int level = user.Level.LevelNum;

		IEnumerable<BundleDescription> remote = user.LastBundleConfig.Bundles
			.Where(b => IsRemote(b) && !IsCached(b))
			.OrderBy(b => b.Level <= level ? 0 : 1)
			.ThenBy(b => b.Level);

		queue.AddRange(remote);
	}

	/// <summary>
	/// Called when a new bundle config arrived: machines that failed before are tried again
	/// </summary>
	public void DownloadNewData()
	{
		failedAttempts.Clear();
		RefreshBundleConfig();
	}

	/// <summary>
	/// Downloads queued machines one at a time, waiting interval seconds between them
	/// </summary>
	public IEnumerator PreloadLoop(float initialDelay, float interval)
	{
		if (initialDelay > 0)
		{
			yield return new WaitForSeconds(initialDelay);
		}

		if (queue.Count == 0)
		{
			RefreshBundleConfig();
		}

		while (true)
		{
			if (downloading == null)
			{
				BundleDescription next = NextDownload();
				if (next != null)
				{
					yield return UnityRunner.Instance.StartCoroutine(Download(next));
				}
			}

			yield return new WaitForSeconds(interval);
		}
	}

	private BundleDescription NextDownload()
	{
		while (queue.Count > 0)
		{
			BundleDescription bundle = queue[0];
			int attempts;

			if (IsCached(bundle) || (failedAttempts.TryGetValue(bundle.Name, out attempts) && attempts >= MaxAttempts))
			{
				queue.RemoveAt(0);
				continue;
			}

			return bundle;
		}

		return null;
	}

	private IEnumerator Download(BundleDescription bundle)
	{
		downloading = bundle;

		while (!Caching.ready)
		{
			yield return null;
		}

		string url = GetBundleUrl(bundle);
		Debug.Log("Preloading machine " + bundle.Name + " from " + url);

		downloadWWW = WWW.LoadFromCacheOrDownload(url, bundle.Version);
		yield return downloadWWW;

		if (string.IsNullOrEmpty(downloadWWW.error))
		{
			// Only warming the cache: the slot scene loads the bundle again when the machine is opened
			if (downloadWWW.assetBundle != null)
			{
				downloadWWW.assetBundle.Unload(false);
			}
			queue.Remove(bundle);
		}
		else
		{
			Debug.LogWarning("Could not preload machine " + bundle.Name + ": " + downloadWWW.error);
			ReportLoadError(bundle.Name);

			// Try the others before this one again
			if (queue.Remove(bundle))
			{
				queue.Add(bundle);
			}
		}

		downloadWWW.Dispose();
		downloadWWW = null;
		downloading = null;
	}

	/// <summary>
	/// Records a failed machine download and tells the lobby
	/// </summary>
	public void ReportLoadError(string machineName)
	{
		int attempts;
		failedAttempts.TryGetValue(machineName, out attempts);
		failedAttempts[machineName] = attempts + 1;

		if (OnLoadError != null)
		{
			OnLoadError();
		}

		PromotedDownloadFailure = true;
	}

	#endregion Downloads
}
