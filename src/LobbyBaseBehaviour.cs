/*
 * Runs the lobby scene: Start makes sure exactly one LoadTarget exists, moves the game state
 * machine into the lobby state, loads cached card textures, wires button and manager events, and
 * checks for a daily bonus, deep-link rewards, a special offer and a VIP dialog. A long coroutine
 * then works through network tasks in order: an upgrade notice, bundle download, a per-user mod
 * file, cross-promo and multi-promo content, ad hooks, and finally the carousel. Choosing a lobby
 * card goes through TransitionToSlot. Remote machines are downloaded first, and then LoadSlot
 * writes the machine's name, type and high-roller flag into the shared LoadTarget and picks a
 * scene by which config asset exists. Update records the scroll position every frame, and
 * PostStart restores it. Derived classes supply the scroll area and fill in the empty virtual
 * hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Engine;
using Facebook.Unity;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

using UnityEngine;

public abstract class LobbyBaseBehaviour : LobbyLogic
{
	/// <summary>
	/// Supplied by derived classes. Its Value is saved every frame by Update, restored by PostStart
	/// and tweened by the scroll buttons.
	/// </summary>
	public abstract tk2dUIScrollableArea BaseScrollArea { get; }
	/// <summary>
	/// LoadCachedLobbyCards does nothing while this is null, and it skips any bundle whose name
	/// already has a sprite here.
	/// </summary>
	public tk2dSpriteCollectionData LocalLobbyCardSprites;
	public tk2dUIItem ScrollLeftButton;
	public tk2dUIItem ScrollRightButton;
	public DooberEmitter CreditEmitter;
	public GameObject CreditWinPrefab;
	/// <summary>
	/// Amount added to or subtracted from the scroll Value on each button click; each tween lasts
	/// 0.5 seconds.
	/// </summary>
	public float ScrollButtonInterval = .1f;
	/// <summary>
	/// The one surviving LoadTarget in the scene. LoadSlot sets its machine fields before calling
	/// the scene load.
	/// </summary>
	protected LoadTarget LoadTarget;
	/// <summary>
	/// Filled by LoadCrossPromoConfig; its promotions are copied to UserManager only when the load
	/// reports Loaded.
	/// </summary>
	protected CrossPromoConfig crossPromoConfig = new CrossPromoConfig();
	private RemoteAssetManager AssetManager = new RemoteAssetManager();

    /// <summary>
    /// Raised when IncentiveManager raises its own reload, and also after an applied user mod that
    /// carries a message.
    /// </summary>
    public override event Action ReloadLobby;
    private Tweener scrollTween = null;

    

	public virtual void Start()
	{
        StatsManager.Instance.QuickEvent("Lobby_Started", false);
        // Removed again in OnDestroy.
        IncentiveManager.Instance.ReloadLobby += IncentiveManager_ReloadLobby;

		Application.targetFrameRate = 60;
		Screen.sleepTimeout = SleepTimeout.SystemSetting;

		// If someone creates an extra LoadTarget, destroy it
		LoadTarget = FindObjectOfType<LoadTarget>();
		// When the scene has no LoadTarget, one is created on a new GameObject, so LoadSlot always
		// has a target to write into.
		if (LoadTarget == null)
		{
			var go = new GameObject("LoadTarget");
			LoadTarget = go.AddComponent<LoadTarget>();
		}

		// This search also returns the object kept above, which the reference comparison skips.
		// Every other LoadTarget has its whole GameObject destroyed.
		UnityEngine.Object[] otherLoaders = FindObjectsOfType(typeof(LoadTarget));
		foreach (var otherLoader in otherLoaders)
		{
			if (otherLoader != LoadTarget)
			{
				Destroy(((otherLoader) as LoadTarget).gameObject);
			}
		}

		// The lobby state is re-entered only from the initial loading state or the lobby state
		// itself; any other current state is left unchanged.
		if (GameStateMachine.Instance.CurrentState is InitLoadingGameState
			|| GameStateMachine.Instance.CurrentState is LobbyGameState)
			GameStateMachine.Instance.TransitionTo(new LobbyGameState());
		
		LoadCachedLobbyCards();
		StartCoroutine(DoNetworkUpdates());
        AdManager.Instance.PreloadAds();
        AssetBundleManager.Instance.OnLoadError += OnAssetBundleLoadError;

		ScrollLeftButton.OnClick += ScrollLeftButton_OnClick;
		ScrollRightButton.OnClick += ScrollRightButton_OnClick;
		// Both buttons are hidden here, so their click handlers fire only if something else
		// reactivates them.
		UpdateScrollButtonVisibility();

        CheckForConsecutiveDailyBonus();

		CheckAppLink();

		// The offer is queued only when one exists and at least 30 minutes have passed since
		// LastViewed; for example, a view 20 minutes ago skips it. Its callback does nothing.
		if(SpecialOfferDialog.CurrentOffer != null && (DateTime.UtcNow - SpecialOfferDialog.LastViewed).TotalMinutes >= 30)
		{
			UILogic uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
			SpecialOfferDialog dialog = uiLogic.DialogManager.CreateDialog<SpecialOfferDialog>("SpecialOfferDialog");
			dialog.Initialize((sender, e) => {});
			uiLogic.DialogManager.Queue(dialog, false);
		}
		
		// ShowVIPDialog checks the same experiment again and adds its own level and frequency
		// limits.
		if(UserManager.Instance.GetExperiment ("VIPLobby") == 1)
		{
			if(UserManager.Instance.User.CurrentLobby == 1)
			{
				ShowVIPDialog();
			}
		}
	}

	/// <summary>
	/// Passes the manager's reload on to this lobby's subscribers. The null check avoids invoking
	/// an event that has none.
	/// </summary>
	private void IncentiveManager_ReloadLobby()
	{
		if (ReloadLobby != null)
		{
			ReloadLobby();
		}
	}

	// the managers outlive the lobby: a lobby loaded again (back from a machine, a reload) is heard alone
	protected override void OnDestroy()
	{
		IncentiveManager.Instance.ReloadLobby -= IncentiveManager_ReloadLobby;
		AssetBundleManager.Instance.OnLoadError -= OnAssetBundleLoadError;
		base.OnDestroy();
	}

	/// <summary>
	/// Called from Start and again on resume from pause. A stored deferred link is parsed directly.
	/// Otherwise the Facebook SDK is asked for both the current and the deferred app link, and each
	/// reply that carries a URL is parsed separately by ProcessAppLink.
	/// </summary>
	private void CheckAppLink()
	{
		// Check for collect immediately in case lobby reloaded.
		IncentiveManager.Instance.CollectLinkRewards();
		if(!string.IsNullOrEmpty(IncentiveManager.DefferedAppLink))
		{
			ParseApplinkUrlReward (IncentiveManager.DefferedAppLink);
		}
		else
		{
			FB.GetAppLink(ProcessAppLink);
			FB.Mobile.FetchDeferredAppLinkData(ProcessAppLink);
		}
	}

	/// <summary>
	/// A null result or one with an error is logged and dropped. Url is preferred and TargetUrl is
	/// the fallback; when both are empty nothing happens.
	/// </summary>
	private void ProcessAppLink(IAppLinkResult result)
	{
		if(result == null)
		{
			Debug.LogError("Null response when looking for Deeplink.");
			return;
		}
		
		if(!string.IsNullOrEmpty(result.Error))
		{
			Debug.LogError(result.Error);
			return;
		}

		var url = string.IsNullOrEmpty(result.Url) ? result.TargetUrl : result.Url;
		if (string.IsNullOrEmpty(url)) return;
		ParseApplinkUrlReward(url);

	}

	/// <summary>
	/// Two URL forms are accepted. Example for the scheme form: "&lt;scheme&gt;://linkid/abc?x=1"
	/// leaves "linkid/abc?x=1", which splits on '/' into ["linkid", "abc?x=1"] and yields link id
	/// "abc". Any other scheme falls back to reading a "linkid=" parameter from the query.
	/// </summary>
	private static void ParseApplinkUrlReward(string url)
	{
		
		try
		{
			// The Uri constructor throws on a null or malformed string; the catch below logs it.
			var uri = new Uri(url);
            // This exact test URL only writes a log line and grants nothing.
            if(url == "mockurl://testing.url")
            {
                Debug.Log("Testing URL detected");
            }
			else if(String.Equals(uri.Scheme, PlatformConstants.LINK_SCHEME, StringComparison.CurrentCultureIgnoreCase))
			{
				// The scheme matched without regard to case, so its length is also the length of
				// the URL's prefix, and cutting by length removes "<scheme>://".
				var query = url.Substring((PlatformConstants.LINK_SCHEME + "://").Length);
				var quereyParts = query.Split('/');
				if(quereyParts.Length >= 2)
				{
					// The first segment is compared in lower case, and the second must be
					// non-empty before the '?' split.
					if(quereyParts[0].ToLower() == "linkid" && (string.IsNullOrEmpty(quereyParts[1]) == false))
					{
						var linkIdQueryStringSplitPart = quereyParts[1].Split('?');
						// The link id is the text before any '?'. For example, "linkid/?x=1" gives
						// an empty id and logs error 0.
						if(linkIdQueryStringSplitPart.Length >= 1 && !string.IsNullOrEmpty(linkIdQueryStringSplitPart[0]))
						{
							IncentiveManager.Instance.CreateAndFlushDailyLinkRewards(linkIdQueryStringSplitPart[0]);

						}
						else
						{
							Debug.LogError(string.Format("Malformed DeepLink 0: {0}", url));
						}
					}
					else
					{
						Debug.LogError(string.Format("Malformed DeepLink 1: {0}", url));
					}
				}
				else
				{
					Debug.LogError(string.Format("Malformed DeepLink 2: {0}", url));
				}
			}
			//old style, deprecated, supported for compatibility (android 'x' apps)
			else
			{
				//split the query to get the param?=value pairs
				var linkIdStartIndex  = uri.Query.IndexOf("linkid=", StringComparison.OrdinalIgnoreCase);
				if(linkIdStartIndex  != -1)
				{
					// Moves past the 7 characters of "linkid=". Example: the query
					// "?a=1&linkid=xyz&b=2" finds the key at 5, so the id starts at 12; the next
					// '&' is at 15, giving length 3 and id "xyz".
					linkIdStartIndex += 7;
					// With no '&' after the id, IndexOf returns -1, the length is not positive,
					// and the rest of the query is taken.
					var linkIdLength = uri.Query.IndexOf("&", linkIdStartIndex, StringComparison.Ordinal) - linkIdStartIndex;
					var linkIdString = linkIdLength > 0 ? uri.Query.Substring(linkIdStartIndex, linkIdLength) : uri.Query.Substring(linkIdStartIndex);
					if(string.IsNullOrEmpty(linkIdString) == false)
					{
						IncentiveManager.Instance.CreateAndFlushDailyLinkRewards(linkIdString);
					}
					else
					{
						Debug.LogError(string.Format("Malformed DeepLink 3: {0}", url));
					}
				}
				else
				{

					Debug.LogError(string.Format("Malformed DeepLink 4: {0}", url));
				}
			}
		}

		catch(Exception)
		{
			// An empty or null URL gets error 5 with the URL; any other exception gets a generic
			// message.
			if(string.IsNullOrEmpty(url))
				Debug.LogError(string.Format("Malformed DeepLink 5: {0}", url));
			else
				Debug.LogError("An error occurred when parsing the Deeplink");
		}

	}

	protected void PostStart()
	{
		IncentiveManager.Instance.FlushAndCreateNoonIncentive();

		// "mysterySpins" is logged only when a derived override of ShowPurchaseSweetenerImage
		// returns true; the base version returns false.
		var banner = "none";

		var paymentShown = ShowPurchaseSweetenerImage();
		if (paymentShown)
		{
			banner = "mysterySpins";
		}
		// Independent of the banner: any remaining sweetener token makes the UI show the
		// sweetener.
		if (UserManager.Instance.User.GetResource("PurchaseSweetenerToken").Count > 0)
		{

			UILogic uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
			uiLogic.OnPurchaseSweetener(true);
		}

		var rememberLobbyExperiment = UserManager.Instance.GetExperiment ("RememberLobbyPosition");
		// Restores only when the experiment is 1 and a position was recorded. Update sets
		// LobbyPositionSaved on every frame, so after one lobby frame the flag stays set.
		if(rememberLobbyExperiment == 1 && UserManager.Instance.User.LobbyPositionSaved)
		{
			BaseScrollArea.Value = (float)UserManager.Instance.User.LastLobbyPosition;
		}

		
		StatsManager.Instance.LogEvent("Lobby_StartCompleted", new Dictionary<string, object> { { "Banner", banner } }, false, 0L, false, 0d);
	}

	public virtual void Update()
    {
		// Escape is ignored while a dialog blocks input. Lobby -1 returns to lobby 1 through the
		// LobbyLoader scene; elsewhere it asks whether to quit.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			var uiLogic = GameObject.FindObjectOfType<UILogic>();
			
			if (uiLogic != null && !uiLogic.HasDialogBlock())
			{
				//If pressed while in ipp, return to world
				if(UserManager.Instance.User.CurrentLobby == -1)
				{
					UserManager.Instance.User.CurrentLobby = 1;
					Application.LoadLevel("LobbyLoader");
				}
				else
				{
					//show dialog asking if they would like to quit
					var dialog = uiLogic.DialogManager.CreateDialog<GenericDialog>("GenericDialog");
					dialog.Init("Quit Game", "Are you sure?", () => { Application.Quit(); }, true, true);
					uiLogic.DialogManager.Queue(dialog, false);
				}
			}
		}

		// Written every frame, so the position PostStart restores is the one from the last frame
		// before leaving the lobby.
		UserManager.Instance.User.LobbyPositionSaved = true;
		UserManager.Instance.User.LastLobbyPosition = BaseScrollArea.Value;
	}

	/// <summary>
	/// Both buttons are hidden whatever the scroll position is; this also runs as the callback at
	/// the end of each scroll tween.
	/// </summary>
	private void UpdateScrollButtonVisibility()
	{
		ScrollLeftButton.gameObject.SetActive(false);
		ScrollRightButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// For each bundle in the last cached config, the bundle-named PNG is read from
	/// persistentDataPath into the shared Util.RemoteLobbyCardMap. Bundles already in the map,
	/// already in the local sprites, or without a file are skipped.
	/// </summary>
	private void LoadCachedLobbyCards()
	{
		var cachedBundleConfig = UserManager.Instance.User.LastBundleConfig;
		if(cachedBundleConfig == null) return;
		if(LocalLobbyCardSprites == null) return;
		foreach (var bundle in cachedBundleConfig.Bundles)
		{
			//Already loaded spritesheet
			if(Util.RemoteLobbyCardMap.ContainsKey(bundle.Name)) continue;

			//Skip bundles with existing sprites
			if(LocalLobbyCardSprites.GetSpriteIdByName(bundle.Name, -1) != -1) continue;

			var path = System.IO.Path.Combine(Application.persistentDataPath, bundle.Name + ".png");
			if(!System.IO.File.Exists(path)) continue;

			// The 2x2 size is only a starting size, since LoadImage resizes the texture to the
			// decoded image. A failed decode leaves the map unchanged.
			Texture2D tex = new Texture2D(2,2,TextureFormat.ARGB4444, false);
			if(tex.LoadImage(System.IO.File.ReadAllBytes(path)))
			{
				Util.RemoteLobbyCardMap[bundle.Name] = tex;
			}
		}
	}

	/// <summary>
	/// The target is computed from Value at click time. Example: Value 0.3 with interval 0.1 tweens
	/// to 0.2 over 0.5 seconds, then the buttons are hidden again. A click during a tween starts
	/// from the in-between value.
	/// </summary>
	private void ScrollLeftButton_OnClick()
	{
		Sequence scrollLeftSequence = new Sequence();
		scrollLeftSequence.Append(HOTween.To(BaseScrollArea, 0.5f, new TweenParms()
			.Prop("Value", BaseScrollArea.Value - ScrollButtonInterval)));
		scrollLeftSequence.AppendCallback(UpdateScrollButtonVisibility);
		scrollLeftSequence.Play();
	}

	private void ScrollRightButton_OnClick()
	{
		Sequence scrollRightSequence = new Sequence();
		scrollRightSequence.Append(HOTween.To(BaseScrollArea, 0.5f, new TweenParms()
			.Prop("Value", BaseScrollArea.Value + ScrollButtonInterval)));
		scrollRightSequence.AppendCallback(UpdateScrollButtonVisibility);
		scrollRightSequence.Play();
	}

	/// <summary>
	/// Only resuming (pauseStatus false) does anything: the notification id is logged and cleared,
	/// a stats session starts, and the deep link and daily bonus are checked again.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			Debug.Log("Lobby Session Start Pause");
			Debug.Log("NOTIF ID: " + ELANManager.GetNotifID());
			ELANManager.ClearNotifID();
			StatsManager.Instance.SessionStart();
			// Check for deeplink again when opened.
			CheckAppLink();
			CheckForConsecutiveDailyBonus ();
		}
	}

	/// <summary>
	/// Hook called by LoadPromoImage with the downloaded lobby promo texture; empty in the base
	/// class.
	/// </summary>
	public virtual void ShowPromoImage(CrossPromotion promo, Texture2D texture)
	{
	}

	
	public virtual bool ShowPurchaseSweetenerImage()
	{
		return false;
	}

	/// <summary>
	/// Hook called from DoNetworkUpdates when an applied user mod has a message.
	/// </summary>
	public virtual void ShowUserMod(UserMod userMod)
	{

	}

	#region Lobby Games

    /// <summary>
    /// Subscribed in Start and removed in OnDestroy; the base version only clears the
    /// promoted-download failure flag.
    /// </summary>
    public virtual void OnAssetBundleLoadError()
    {
        AssetBundleManager.Instance.PromotedDownloadFailure = false;
    }

	public void TransitionToSlot(BundleDescription bundle, DownloadableLobbyCard card)
	{
		TransitionToSlot(bundle.Name, bundle.LoadType, card,bundle.Level);
	}

	public void TransitionToSlot(string name, string type, DownloadableLobbyCard card, int level)
	{
	    // The "ComingSoon" card name is never loaded.
	    if (name == "ComingSoon") return;

	    Debug.Log(name + " " + type);
	    // "Remote" machines are downloaded through a coroutine before LoadSlot runs; every other
	    // type loads right away.
	    if (type == "Remote")
	    {
	        StartCoroutine(LoadSlotAsync(name, card));
	    }
	    else
	    {
	        LoadSlot(name, type, level);
	    }
	}

	/// <summary>
	/// Logs the selection, works out the high-roller flag, fills in LoadTarget and picks a scene.
	/// Example for name "Foo": a non-empty FooConfig asset leads to MultiSlot; otherwise an
	/// existing Foo_Simple asset leads to SimpleSlot; otherwise Slot is loaded.
	/// </summary>
	void LoadSlot(string name, string type, int level)
	{
	    StatsManager.Instance.LogEvent(
	        "selectMachine",
	        new Dictionary<string, object> { { "machine", name }, { "machineLevel", level } },
	        false, 0L, false, 0d);

	    //Detect High Roller
	    var isHighRoller = false;
	    // LastBundleConfig is dereferenced here, so it must be non-null; a null HighRollerConfigs
	    // just means no high rollers.
	    var highRollers = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs;
	    if (highRollers != null)
	    {
	        foreach (var highRoller in highRollers)
	        {
	            if (highRoller.Id == name)
	            {
	                isHighRoller = true;
	                break;
	            }
	        }
	    }

	    Debug.Log("TRANSITIONING TO " + name);

	    LoadTarget.MachineName = name;
	    LoadTarget.LoadType = type;
	    LoadTarget.IsHighRoller = isHighRoller;

	    var text = Resources.Load<TextAsset>(name + "Config");

	    if (text == null || text.bytes.Length == 0)
	    {
	        text = Resources.Load<TextAsset>(name + "_Simple");
	        if (text == null)
	            Application.LoadLevel("Slot");
	        else
	            Application.LoadLevel("SimpleSlot");
	    }
	    else
	    {
	        MultiSlotLoader.TargetMachine = name;
	        Application.LoadLevel("MultiSlot");
	    }
	}

	/// <summary>
	/// Returns early if the card is already downloading or the bundle name is not in the cached
	/// config. The card shows the loader's progress, the coroutine waits for the
	/// "&lt;name&gt;Machine" bundle, and then LoadSlot follows.
	/// </summary>
	IEnumerator LoadSlotAsync(string machineName, DownloadableLobbyCard card)
	{
		if(card.IsRemoteDownloading())
		{
			Debug.Log("Lobby already downloading");
			yield break;
		}
		var bundle = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Name == machineName);
		if (bundle == null)
		{
			Debug.Log("Couldnt find bundle description for slot " + machineName);
			yield break;
		}
		var loader = new AssetBundleLoader();
		loader.warmCache = true;
		card.ShowDownloadProgress (loader);
        var url = AssetBundleManager.GetBundleUrl(bundle);
        yield return StartCoroutine(loader.LoadBundle(url, bundle.Version, machineName + "Machine"));
		card.EndDownloadProgress ();
		LoadSlot(machineName, bundle.LoadType, bundle.Level);
		
    }
	#endregion

	/// <summary>
	/// Each yield here waits for the step before it, except the upgrade callback and the preload
	/// loop, which run alongside the rest.
	/// </summary>
	IEnumerator DoNetworkUpdates()
	{
		var upgradeUrl = RemoteAssetManager.GetPlatformUrl("VersionUpgrade.txt");
		var remoteUpgradeInfo = AssetManager.Load<RemoteJSON>(upgradeUrl);
		// Runs whenever the JSON arrives, apart from the rest of this sequence, and disposes the
		// remote asset after handling it.
		remoteUpgradeInfo.OnComplete += ((RemoteAsset remoteAsset) => 
		  {
			const string upgradeInfoKey = "upgradeInfo";
			if(remoteUpgradeInfo.Data != null && remoteUpgradeInfo.Data.ContainsKey(upgradeInfoKey))
			{
				var upgradeInfo = remoteUpgradeInfo.Data[upgradeInfoKey] as Dictionary<string,object>;
				var message = upgradeInfo.ContainsKey("message") ? upgradeInfo["message"] as string : "Upgrade your app now for the latest improvements, fixes, and machines!";
				var config = PlatformConstants.GetConfig<RateAppConfig>();
				var defaultUrl = config != null ? config.Url : "http://www.publisher.example/"; 
				var url = upgradeInfo.ContainsKey("url") ? upgradeInfo["url"] as string : defaultUrl;
				// Only a boxed bool is read; any other value counts as false. A required upgrade
				// passes false for both dialog flags.
				var required = upgradeInfo.ContainsKey("required") ? upgradeInfo["required"] as bool? ?? false : false;
				
				var uiLogic = GameObject.FindObjectOfType<UILogic>();
				uiLogic.ShowGenericDialog("Install Update?", message, ()=>Application.OpenURL(url), !required, !required);
			}
			else
			{
				Debug.Log("No version upgade data currently found.");
			}
			remoteUpgradeInfo.Dispose();
		  });
		yield return StartCoroutine(Util.TryDownloadBundleAndDependencies(AssetManager, LocalLobbyCardSprites));
		// Fetched per user ID. Any download error, including a missing file, counts as "no mod".
		var usermodUrl = PlatformConstants.REMOTE_GAME_BASE + "/Users/" + UserManager.Instance.User.UserID + "/UserMod.bytes";
		WWW usermodwww = new WWW(usermodUrl);
		yield return usermodwww;
		if (String.IsNullOrEmpty(usermodwww.error))
		{
			try{
				StatsManager.Instance.QuickEvent("UserMod_Found", true);
				var modStream = new MemoryStream(usermodwww.bytes);
				var mod = new UserMod(modStream);
				// When the mod applies, the user is saved, each absolute and delta resource is
				// logged, and a message triggers ShowUserMod plus a lobby reload. Experiment
				// overrides are applied even if the mod did not execute. Any exception is logged
				// and the coroutine carries on.
				if(mod.TryExecuteMod(UserManager.Instance.User))
				{
					UserManager.Instance.Save(true);
					foreach(Resource res in mod.Absolutes)
					{
						StatsManager.Instance.LogEvent("UserModUpdate",
							new Dictionary<string, object> {
								{ "version", mod.Version },
								{ "resource", res.Name },
								{ "amount", res.Count },
								{ "action", "absolute" } },
							false, 0L, true, 0d);
					}

					foreach(Resource res in mod.Deltas)
					{
						StatsManager.Instance.LogEvent("UserModUpdate",
							new Dictionary<string, object> {
								{ "version", mod.Version },
								{ "resource", res.Name },
								{ "amount", res.Count },
								{ "action", "delta" } },
							false, 0L, true, 0d);
					}

					if(!string.IsNullOrEmpty(mod.Message))
					{
						ShowUserMod(mod);
						if (ReloadLobby != null)
						{
							ReloadLobby();
						}
					}
				}

				if (mod.Experiments != null)
				{
					foreach(var exp in mod.Experiments)
					{
                        UserManager.Instance.SetExperimentOverride(exp.Name, exp.Value);
					}
				}
			} catch (Exception ex) {
				Debug.LogError("Exception while retrieving usermod file from net:\n"+ex.ToString());
			}
		}
		else
		{
			Debug.Log("No UserMod found!");
		}

		// Sent after any user-mod experiment overrides have been applied.
		StatsManager.Instance.SendExperimentStats();

        StartCoroutine(AssetBundleManager.Instance.PreloadLoop(0f, 5f));

		// Loaded once per UserManager lifetime. The flag is set only after a successful load, so a
		// failed load is tried again the next time the lobby starts.
		if (!UserManager.Instance.CrossPromosLoaded)
		{
			yield return StartCoroutine(LoadCrossPromoConfig());
		}

		CrossPromotion promo;
		// Each experiment separately starts an image load: the lobby image through
		// GetPromoImageURL, and the dialog and out-of-credits images into static fields of those
		// dialogs.
		if (TryGetCrossPromo(out promo))
		{
			if (UserManager.Instance.GetExperiment("XPromoLobby") != 0)
			{
				StartCoroutine(LoadPromoImage(promo));
			}

			if (UserManager.Instance.GetExperiment("XPromoOOCDialog") != 0 || UserManager.Instance.GetExperiment("XPromoLobbyDialog") != 0)
			{
				CrossPromoDialog.CrossPromo = promo;
				StartCoroutine(LoadPromoImage(promo.ClassicDialogURL, AdditionalPlacement.Dialog));
			}

			if (UserManager.Instance.GetExperiment("XPromoOOC") != 0)
			{
				OutOfCreditsDialogXPromo.CrossPromo = promo;
				StartCoroutine(LoadPromoImage(promo.ClassicOocURL, AdditionalPlacement.Ooc));
			}
		}

		// The first lobby in AdManager's lifetime fires "session_start"; every later one fires
		// "return_to_lobby".
		if (AdManager.Instance.LoadedLobbyOnce)
		{
			AdManager.Instance.TriggerAdHook("return_to_lobby", false);
		}
		else
		{
			AdManager.Instance.TriggerAdHook("session_start", false);
			AdManager.Instance.LoadedLobbyOnce = true;
		}
		
		// Runs when the experiment is 0. Images are preloaded only if the config loaded, the
		// player is above level 5, and nothing was preloaded yet; for example, 12 entries preload
		// indices 0 to 7.
		if(UserManager.Instance.GetExperiment("MultiPromoDisabled") == 0)
		{
			yield return StartCoroutine(MultiPromoConfig.Instance.LoadFromWeb());
			//Only preload up to 8 images
			if (MultiPromoConfig.Instance.Loaded && UserManager.Instance.User.Level.LevelNum > 5 && !MultiPromoConfig.Instance.Preloaded)
			{
				for (int i = 0; i < MultiPromoConfig.Instance.ValidMultiPromo.Entries.Count && i < 8; i++)
				{
					StartCoroutine(MultiPromoConfig.Instance.PreloadEntryImage(MultiPromoConfig.Instance.ValidMultiPromo.Entries[i].ImageURL));
				}
			}
		}

		AssetBundleManager.Instance.DownloadNewData();
		// LoadCarousel is a hook that is empty in the base class, called last.
		LoadCarousel();
	}

	/// <summary>
	/// A first view is registered and logged only after the image downloads and decodes
	/// successfully.
	/// </summary>
	IEnumerator LoadPromoImage(CrossPromotion promo)
	{
		var image = GetPromoImageURL(promo);
		if (!string.IsNullOrEmpty(image))
		{
			Debug.Log("Attempting load of: " + image);
			var imageDownload = new WWW(image);
			yield return imageDownload;
			if (string.IsNullOrEmpty(imageDownload.error))
			{
				var formattedTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
				imageDownload.LoadImageIntoTexture(formattedTexture);

				ShowPromoImage (promo, formattedTexture);


				UserManager.Instance.RegisterCrossPromoFirstView(promo);
				StatsManager.Instance.LogEvent("CrossPromoView",
					new Dictionary<string, object> { { "promoID", promo.ID }, { "source", promo.Placement }, { "version", "V_1.0" } },
					false, 0L, false, 0d);
			}
			else
			{
				Debug.LogError("Error loading profile image: " + image);
			}
		}
		else
		{
			Debug.LogWarning("Xpromo image URL empty; not attempting to load.");
		}
	}

	/// <summary>
	/// Stores the texture in the static field of the matching dialog. Any placement other than Ooc
	/// or Dialog throws inside the coroutine.
	/// </summary>
	IEnumerator LoadPromoImage(string image , AdditionalPlacement placement)
	{
		if (string.IsNullOrEmpty(image))
		{
			
			Debug.LogWarning("Xpromo image URL empty; not attempting to load.");
			yield break;
		}
		Debug.Log("Attempting load of: " + image);
		var imageDownload = new WWW(image);
		yield return imageDownload;
		if (string.IsNullOrEmpty(imageDownload.error))
		{
			var formattedTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			imageDownload.LoadImageIntoTexture(formattedTexture);
			switch (placement)
			{
				case AdditionalPlacement.Ooc:
					OutOfCreditsDialogXPromo.CrossPromoImage = formattedTexture;
					break;
				case AdditionalPlacement.Dialog:
					CrossPromoDialog.CrossPromoImage = formattedTexture;
					break;
				default:
					throw new ArgumentOutOfRangeException("placement", placement, null);
			}
		}
		else
		{
			Debug.LogError("Error loading profile image: " + image);
		}
	}

	/// <summary>
	/// Virtual so a derived lobby can choose another image; the base version returns ImageURL.
	/// </summary>
	protected virtual string GetPromoImageURL(CrossPromotion promo)
	{
		return promo.ImageURL;
	}

	IEnumerator LoadCrossPromoConfig()
	{
		yield return StartCoroutine(crossPromoConfig.LoadFromWeb());
		if (crossPromoConfig.Loaded)
		{
			OnCrossPromoConfigLoaded();
		}
	}

	void OnCrossPromoConfigLoaded()
	{
		UserManager.Instance.CrossPromosLoaded = true;
		UserManager.Instance.CrossPromos = crossPromoConfig.CrossPromotions;
	}

	/// <summary>
	/// Registers the click, adds the Adjust parameters to the link and opens it. A non-empty
	/// placement replaces promo.Placement in the logged source.
	/// </summary>
	public static void TriggerCrossPromo(CrossPromotion promo, string placement = null)
	{
		UserManager.Instance.RegisterCrossPromoClick(promo);
		var url = Util.SetAdjustParams(promo.LinkURL, promo.ID, "Game", PlatformConstants.LINK_SCHEME);

		Application.OpenURL(url);

		StatsManager.Instance.LogEvent("CrossPromoClick",
		                               new Dictionary<string, object> {
		                                   { "promoID", promo.ID },
		                                   { "source", string.IsNullOrEmpty(placement) ? promo.Placement : placement },
		                                   { "version", "V_1.0" } },
		                               false, 0L, false, 0d);
	}

	/// <summary>
	/// Fails for players at level 4 or below, when CrossPromoDisabled is set, outside lobby 1, or
	/// for payers under CrossPromoExcludePayers. For example, a level-4 player gets false. promo is
	/// null whenever the result is false.
	/// </summary>
	public static bool TryGetCrossPromo(out CrossPromotion promo)
	{
		promo = null;
		if (UserManager.Instance.User.Level.LevelNum <= 4) return false;
		if (UserManager.Instance.GetExperiment("CrossPromoDisabled") != 0) return false;
		if (UserManager.Instance.User.CurrentLobby != 1) return false;
		if(UserManager.Instance.User.Stats.PayerStatus && UserManager.Instance.GetExperiment("CrossPromoExcludePayers") != 0) return false;

		promo = UserManager.Instance.GetCrossPromotion ("Lobby");
		if (promo == null) return false;

		return true;
	}

	public virtual void EmitCoinDoobers()
	{ 
	}
	
	/// <summary>
	/// Returns if a daily bonus dialog is already showing or queued. A UILogic must exist in the
	/// scene, since it is dereferenced.
	/// </summary>
	public void CheckForConsecutiveDailyBonus()
	{
		var uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
		
		// If the dialog is already on screen, return
		var currentDialogs = uiLogic.DialogManager.GetCurrentDialogs();
		foreach (var d in currentDialogs)
		{
			if (d is DailyBonusDialog)
			{
				return;
			}
		}
		
		//If the dialog is already queued, return
		var queuedDialogs = uiLogic.DialogManager.GetQueuedDialogs();
		foreach (var d in queuedDialogs)
		{
			if (d is DailyBonusDialog)
			{
				return;
			}
		}
		
		DateTime? collectTime = UserManager.Instance.User.GetDate(PlatformConstants.DATE_CONSECUTIVE_DAILY_BONUS_COLLECT );
		// Converts an old collect date to local time and moves it under the locale key, so later
		// checks read only that key.
		if (collectTime != null)
		{
			DateTime realCollectTime = collectTime.Value;
			realCollectTime = realCollectTime.ToLocalTime();

			UserManager.Instance.User.Dates.Remove(PlatformConstants.DATE_CONSECUTIVE_DAILY_BONUS_COLLECT );
			UserManager.Instance.User.SetDate(PlatformConstants.DATE_CONSECUTIVE_DAILY_BONUS_LOCALE, realCollectTime);
		}
		collectTime = UserManager.Instance.User.GetDate(PlatformConstants.DATE_CONSECUTIVE_DAILY_BONUS_LOCALE );
		var now = DateTime.Now;
		
		int streak = 1;
	    int displayStreak = 1;
		var showDialog = false;
		
		//if it's your first login
		if (collectTime == null)
		{
			streak = 1;
	        displayStreak = streak;
			showDialog = true;
		}
		
		else
		{
			// No stored date or a gap of more than one day gives streak 1. A gap of exactly one
			// day adds one to the stored streak. Any other gap shows no dialog.
			var daysSince = Util.DaysSinceDate(collectTime.Value,false);
			
			//reset streak if last login was greater than 1 day ago
			if (daysSince > 1)
			{
				streak = 1;
                displayStreak = streak;
				showDialog = true;
				StatsManager.Instance.QuickEvent(StatPaths.Event.DailyBonusStreakReset);
			}
			else if (daysSince == 1)
			{
				//Gets number of consecutive logins.
				streak = Convert.ToInt32(UserManager.Instance.User.GetResource(PlatformConstants.RESOURCE_DAILY_BONUS_STREAK).Count + 1);
                displayStreak = streak; 
				// displayStreak stays uncapped, but the payout multiplier is capped at 5. Example:
				// stored 6 gives display 7 and multiplier 5.
				streak = Math.Min(streak, 5);
				showDialog = true;
			}
		}
		//Display dialog
		if (showDialog)
		{
			var streakMultiplier = 500;

			var dialog = uiLogic.DialogManager.CreateDialog<DailyBonusDialog>("DailyBonusDialog");
			//Calculate amount of credits granted and create amount for VIP bonus
		    var vipConfig = PlatformConstants.GetConfig<VIPConfig>();
			var tier = vipConfig.Tiers[VIPUserEx.CalculateVIPTier(UserManager.Instance.User, vipConfig.Tiers)];
			// Example: multiplier 5 gives 2500; with DailyBonusPercent 0.1 the VIP bonus is 250,
			// for a total of 2750.
			var amount = streakMultiplier * streak;
			var vipBonus = Math.Round(amount * tier.DailyBonusPercent);

            var totalCreditGrant = amount + vipBonus;
			
			StatsManager.Instance.LogEvent(StatPaths.Event.DailyBonusStreakRewarded,
				new Dictionary<string, object> { { "streak", displayStreak }, { "multiplier", streak }, { "total", totalCreditGrant } },
				false, 0L, false, 0d);
			dialog.Init(displayStreak, streakMultiplier, streak, vipBonus, totalCreditGrant);
			uiLogic.DialogManager.Queue(dialog, false);
			
			//Subscribe to dialog event to update streak and credits.
			dialog.OnClose += () =>
			{
				EmitCoinDoobers ();
				UserManager.Instance.User.Credits += totalCreditGrant;
				UserManager.Instance.User.GetResource(PlatformConstants.RESOURCE_DAILY_BONUS_STREAK).Count = displayStreak;
				UserManager.Instance.User.SetDate(PlatformConstants.DATE_CONSECUTIVE_DAILY_BONUS_LOCALE, now);
				StatsManager.Instance.AppendHeartbeatStatsData("Inflow","dailyStreak", totalCreditGrant);
				
				//Increment day streak and create summary notification
				var nextDayAmount = streakMultiplier * Math.Min(streak+1,5);
				var nextDayVip = Math.Round((double)nextDayAmount * tier.DailyBonusPercent);
				IncentiveManager.Instance.FlushAndCreateWelcomeBackIncentive(((int)(nextDayAmount + nextDayVip)));
				UserManager.Instance.Save(true);
			};
		}
	}
	
	/// <summary>
	/// Skipped in lobby -1, below level 7, or when a VIP dialog is already showing or queued. It is
	/// shown at most 3 times in total and at most once per day; for example, a player who has seen
	/// it twice, last yesterday, sees it a third and final time.
	/// </summary>
	public void ShowVIPDialog()
	{
		if(UserManager.Instance.User.CurrentLobby == -1 || UserManager.Instance.User.Level.LevelNum < 7)
			return;
		
		var uiLogic = (UILogic)FindObjectOfType(typeof(UILogic));
		// If the dialog is already on screen, return
		var currentDialogs = uiLogic.DialogManager.GetCurrentDialogs();
		foreach (var d in currentDialogs)
		{
			if (d is VIPLoungeDialog)
			{
				return;
			}
		}
		
		//If the dialog is already queued, return
		var queuedDialogs = uiLogic.DialogManager.GetQueuedDialogs();
		foreach (var d in queuedDialogs)
		{
			if (d is VIPLoungeDialog)
			{
				return;
			}
		}
		
		if(UserManager.Instance.GetExperiment("VIPLobby") == 1)
		{
			var numSeen = UserManager.Instance.User.GetResource("VIPLoungeDialogCount").Count;
			
			if(numSeen < 3)
			{
				DateTime? viewDate = UserManager.Instance.User.GetDate("VIPLoungeDialog");
				if (viewDate == null)
				{	
					uiLogic.DialogManager.CreateAndQueueDialog<VIPLoungeDialog>("VIPLoungeDialog", false).init("Lobby");
					UserManager.Instance.User.SetDate("VIPLoungeDialog", DateTime.Now);
					UserManager.Instance.User.GetResource("VIPLoungeDialogCount").Count += 1;
				}
				else
				{
					var daysSince = Util.DaysSinceDate(viewDate.Value, false);
					if(daysSince > 0)
					{
						uiLogic.DialogManager.CreateAndQueueDialog<VIPLoungeDialog>("VIPLoungeDialog", false).init("Lobby");
						UserManager.Instance.User.SetDate("VIPLoungeDialog", DateTime.Now);
						UserManager.Instance.User.GetResource("VIPLoungeDialogCount").Count += 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Empty hooks in the base class for derived lobbies to override.
	/// </summary>
	public virtual void StopMusic()
	{
	}

	public virtual void StartMusic()
	{
		
	}
	
	public virtual void PauseCreditView()
	{
	}
	
	public virtual void StartCreditView()
	{
		
	}

	/// <summary>
	/// Called at the end of DoNetworkUpdates, after DownloadNewData.
	/// </summary>
	protected virtual void LoadCarousel()
	{
		
	}
}
