using System;
using System.Collections;
using System.IO;
using Engine;
using UnityEngine;

/// <summary>
/// The logic of the LobbyLoader scene. At the game's start it loads the saved player (or makes a new one), the
/// remote config (from the web, else the disk copy, else the one shipped with the game), the bundle config and
/// the stats session. Then, every time the scene loads, it puts up the lobby the player is in: the casino lobby
/// or the VIP lounge (the map lobby after a machine menu's map button), each with its UI and camera, and the lobby
/// art from its asset bundle where there is one.
/// </summary>
public class PreLobbyLogic : MonoBehaviour
{
	/// <summary>Where the bundle config in use came from: "Web", "Disk" or "App".</summary>
	public static string CONFIG_LOADED_FROM = "App";

	/// <summary>The disk copy of the last bundle config downloaded, under Application.persistentDataPath.</summary>
	public static string DISK_BUNDLE_BYTES_NAME = "Bundles.bytes";

	public const string BundlesResource = "Bundles";
	public const string CasinoLobbyPrefab = "Lobby/LobbyOrtho";
	public const string VIPLobbyPrefab = "Lobby/LobbyOrthoVIP";
	public const string MapLobbyPrefab = "Lobby/LobbyMap";
	public const string LobbyUIPrefab = "Lobby/LobbyUI";
	public const string CasinoLobbyArt = "LobbyOrtho.unity3d";
	public const string VIPLobbyArt = "LobbyOrthoVIP.unity3d";

	/// <summary>Seconds the start waits for the remote config from the web before it uses the disk or app copy.</summary>
	public float WebConfigTimeout = 5f;

	/// <summary>Set by the map button of a machine's menu: the next lobby put up is the map lobby.</summary>
	public static bool ShowMap;

	private static RemoteConfig remoteConfig;
	private static UnityRunner bootedWith;

	private bool webConfigDone;

	IEnumerator Start()
	{
		if (bootedWith == null || UserManager.Instance.User == null)
		{
			yield return StartCoroutine(Boot());
		}
		yield return StartCoroutine(LoadLobby(UserManager.Instance.User.CurrentLobby == -1));
	}

	/// <summary>What the game does once per run before any lobby shows.</summary>
	IEnumerator Boot()
	{
		UnityRunner runner = UnityRunner.Instance;
		BundleConfig bundleConfig = LoadBundleConfig();

		IEnumerator initialize = UserManager.Instance.Initialize();
		while (initialize.MoveNext())
		{
			yield return initialize.Current;
		}
		User user = UserManager.Instance.User;
		user.LastBundleConfig = bundleConfig;
		Debug.Log("Player " + user.UserID + ": " + user.Credits + " credits, level " + user.Level.LevelNum);
		PersistedLogicManager.Instance.CheckIncentives();
		runner.StartCoroutine(UserManager.Instance.TryFacebookPersistenceSync());

		if (remoteConfig == null)
		{
			yield return StartCoroutine(LoadRemoteConfig());
		}
		UserManager.Instance.SetExperimentOverrides(remoteConfig.ExperimentOverrides);
		Util.SetBundleExperiments(bundleConfig);

		StatsManager.Instance.Init();
		StatsManager.Instance.SessionStart();
		UserManager.Instance.Save(true);
		bootedWith = runner;
	}

	IEnumerator LoadRemoteConfig()
	{
		RemoteConfig config = new RemoteConfig();
		webConfigDone = false;
		StartCoroutine(LoadRemoteConfigFromWeb(config));

		float waited = 0f;
		while (!webConfigDone && waited < WebConfigTimeout)
		{
			waited += Time.deltaTime;
			yield return null;
		}

		if (!config.Loaded)
		{
			config.CancelWebLoad = true;
			config.LoadFromDisk();
		}
		Debug.Log("Remote config " + RemoteConfig.LastLoadedVersion + " loaded from " + RemoteConfig.CONFIG_LOADED_FROM);
		remoteConfig = config;
	}

	IEnumerator LoadRemoteConfigFromWeb(RemoteConfig config)
	{
		yield return StartCoroutine(config.LoadFromWeb());
		webConfigDone = true;
	}

	/// <summary>The disk copy of the bundle config when it is newer than the one shipped with the game, else that one.</summary>
	static BundleConfig LoadBundleConfig()
	{
		BundleConfig appConfig = null;
		TextAsset shipped = Resources.Load(BundlesResource) as TextAsset;
		if (shipped != null)
		{
			using (Stream s = new MemoryStream(shipped.bytes))
			{
				appConfig = new BundleConfig(s);
			}
		}

		BundleConfig diskConfig = null;
		string diskPath = Path.Combine(Application.persistentDataPath, DISK_BUNDLE_BYTES_NAME);
		if (File.Exists(diskPath))
		{
			try
			{
				using (Stream s = File.OpenRead(diskPath))
				{
					diskConfig = new BundleConfig(s);
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Could not read the bundle config on disk: " + e.Message);
			}
		}

		if (diskConfig != null && (appConfig == null || diskConfig.ConfigVersion > appConfig.ConfigVersion))
		{
			CONFIG_LOADED_FROM = "Disk";
			return diskConfig;
		}
		CONFIG_LOADED_FROM = "App";
		return appConfig;
	}

	/// <summary>Puts up the camera, the UI and the lobby (the VIP lounge or the casino), with its art if its bundle is cached.</summary>
	IEnumerator LoadLobby(bool vip)
	{
		if (tk2dCamera.Instance == null)
		{
			GameObject view = new GameObject("Main Camera");
			view.tag = "MainCamera";
			view.AddComponent<tk2dCamera>();
		}
		if (GameObject.Find("BundleTracker") == null)
		{
			GameObject tracker = new GameObject("BundleTracker");
			tracker.AddComponent<GUIText>();
			tracker.AddComponent<BundleTracker>();
		}
		if (FindObjectOfType<UILogic>() == null)
		{
			Instantiate(Resources.Load<GameObject>(LobbyUIPrefab)).name = "UI";
		}

		LobbyLoader artLoader = new LobbyLoader(new LobbyConfig
		{
			Version = UserManager.Instance.User.LastBundleConfig.ConfigVersion,
			Filename = vip ? VIPLobbyArt : CasinoLobbyArt
		});
		GameObject art = null;
		if (artLoader.IsCached())
		{
			yield return StartCoroutine(artLoader.Load());
			art = artLoader.LobbyBG;
		}
		else
		{
			UnityRunner.Instance.StartCoroutine(artLoader.Load());
		}

		GameObject lobby = Instantiate(Resources.Load<GameObject>(ShowMap ? MapLobbyPrefab : vip ? VIPLobbyPrefab : CasinoLobbyPrefab));
		lobby.name = ShowMap ? "Map" : vip ? "VIPLounge" : "Lobby";
		if (art != null && !ShowMap)
		{
			GameObject background = Instantiate(art);
			background.transform.SetParent(lobby.transform, false);
		}
		ShowMap = false;
	}
}
