using System.Collections;
using UnityEngine;

/// <summary>
/// Downloads (or reads from the cache) one machine bundle and makes it the machine the slot scene plays
/// </summary>
public class AssetBundleLoader
{
	private const string MachineAssetSuffix = "Machine";

	/// <summary>The download in progress; its progress drives the lobby card's bar</summary>
	public WWW m_WWW;

	/// <summary>Wait for the bundle cache before downloading, so the bundle is stored for later sessions</summary>
	public bool warmCache;

	public string Error { get; private set; }

	public bool Succeeded
	{
		get { return string.IsNullOrEmpty(Error); }
	}

	/// <summary>
	/// Loads the bundle at url (cached by version) and hands it to SlotLoader; assetName is the machine's
	/// main asset, "&lt;machine&gt;Machine"
	/// </summary>
	public IEnumerator LoadBundle(string url, int version, string assetName)
	{
		Error = null;

		if (warmCache)
		{
			while (!Caching.ready)
			{
				yield return null;
			}
		}

		string machineName = assetName.EndsWith(MachineAssetSuffix) ? assetName.Substring(0, assetName.Length - MachineAssetSuffix.Length) : assetName;

		m_WWW = WWW.LoadFromCacheOrDownload(url, version);
		yield return m_WWW;

		if (!string.IsNullOrEmpty(m_WWW.error))
		{
			Error = m_WWW.error;
			Debug.LogError("Could not load machine " + machineName + ": " + Error);
			m_WWW.Dispose();
			m_WWW = null;
			AssetBundleManager.Instance.ReportLoadError(machineName);
			yield break;
		}

		AssetBundle bundle = m_WWW.assetBundle;
		if (bundle == null)
		{
			// Downloaded, but with no asset bundle to read: the machine plays from what ships in Resources
			Debug.Log("Downloaded machine " + machineName + " from " + url + "; it plays from Resources");
			SlotLoader.SetLatest(null);
		}
		else
		{
			Object machineAsset = null;

			if (bundle.Contains(assetName))
			{
				AssetBundleRequest request = bundle.LoadAssetAsync(assetName);
				yield return request;
				machineAsset = request.asset;
			}

			SlotLoader.SetLatest(new SlotLoader(machineName, bundle, machineAsset));
		}

		m_WWW.Dispose();
		m_WWW = null;
	}
}
