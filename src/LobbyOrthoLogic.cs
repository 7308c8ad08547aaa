/*
 * Runs the classic lobby screen: it builds a horizontal row of lobby pages from the user's last
 * bundle config, pages through them with tweened moves, and drives a daily bonus button that
 * either collects coins directly or opens a reward wheel, depending on the managed config. Start
 * sets shared state in a fixed order: Layouts and PageUnitWidth before BuildPages, AllPages before
 * any Shift, and WheelMachine before the bonus timer coroutine calls CanCollectDailyBonus.
 * Once-per-second loops (two coroutines and an InvokeRepeating) refresh the challenge countdown,
 * the bonus button and the background effects. It also queues startup dialogs, inserts promo cards
 * ahead of the pages and restores the last scroll position.
 */
using Engine;
using Engine.Machine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LobbyOrthoLogic : LobbyBaseBehaviour
{
	public LobbyCarousel Carousel;

	public tk2dUIItem NextPageButton;

	public tk2dUIItem PrevPageButton;

	public tk2dUIItem DailyBonusButton;

	public tk2dUIItem MenuButton;

	public tk2dUIItem ChallengeButton;

	public tk2dUIItem OfferWallButton;

	public DooberEmitter DailyBonusCoinEmitter;

	public GameObject DailyBonusAnimationPrefab;

	public FlyupText FlyupTextPrefab;

	public LobbyPage LobbyPagePrefab;

	public Transform PageContainer;

	public float PageOffset;

	public tk2dUIScrollableArea ScrollArea;

	public CreditView CreditView;

	public LevelView LevelView;

	public LobbyWheel LobbyWheelPrefab;

	public Transform WheelContainer;

	public GameObject UIContainer;

	public tk2dTextMesh DailyBonusText;

	public tk2dSprite DailyBonusImage;

	public tk2dSlicedSprite DailyBonusButtonSprite;

	public tk2dSprite DailyTitleSprite;

	public GameObject DailyBonusTimerSprite;

	public tk2dUIItem RateAppPostBonusUI;

	public GameObject DailyBonusEventRoot;

	public tk2dSprite DailyBonusEventIcon;

	public tk2dSprite DailyBonusEventDescription;

	public tk2dTextMesh ChallengeCountdownText;

	public AudioClip Music;

	public GameObject DailyBonusVFX;

	public GameObject BackgroundShimmerVFX;

	public GameObject GiftingVFX;

	public GameObject VIPVFX;

	public tk2dSpriteCollectionData PurchaseSweetenerCollection;

	/// <summary>
	/// Resting local position of the bonus image's parent, captured when the bounce starts and
	/// restored when it is killed, because the tweens move it relatively.
	/// </summary>
	private Vector3 DailyBonusBounceStartingPosition;

	/// <summary>
	/// Set once the watch-to-earn impression event is logged, so it is sent at most once per lobby
	/// instance.
	/// </summary>
	private bool sentWTEStat;

	public override tk2dUIScrollableArea BaseScrollArea
	{
		get
		{
			return ScrollArea;
		}
	}

	private AudioSource BackgroundMusic
	{
		get;
		set;
	}

	private List<LobbyLayoutConfig> Layouts
	{
		get;
		set;
	}

	private int CurrentPageIndex
	{
		get;
		set;
	}

	protected LobbyPage[] AllPages
	{
		get;
		set;
	}

	private bool AnimatingPage
	{
		get;
		set;
	}

	private LobbyWheel WheelInstance
	{
		get;
		set;
	}

	private LobbyDailyBonusWheelMachine WheelMachine
	{
		get;
		set;
	}

	/// <summary>
	/// Width of one page in the page container's units, set in Start and used for page placement,
	/// paging limits, content length and shimmer spacing.
	/// </summary>
	protected float PageUnitWidth
	{
		get;
		set;
	}

	private tk2dCamera TK2DCamera
	{
		get;
		set;
	}

	private UILogic UI
	{
		get;
		set;
	}

	private Sequence DailyBonusBounce
	{
		get;
		set;
	}

	/// <summary>
	/// Counts UpdateLobbyVFX calls and selects which shimmer, page and periodic effect is active on
	/// each tick.
	/// </summary>
	private int VFXTick
	{
		get;
		set;
	}

	private GameObject[] VFXShimmerPool
	{
		get;
		set;
	}

	private UserModNotif ModNotif
	{
		get;
		set;
	}

	private tk2dTextMesh RateAppTimerText
	{
		get;
		set;
	}

	public override void Start()
	{
		base.Start();
		// UI is looked up here and later used without null checks by most dialog paths, so those
		// paths need a UILogic in the scene.
		UI = UnityEngine.Object.FindObjectOfType<UILogic>();
		Layouts = UserManager.Instance.User.LastBundleConfig.LobbyLayouts;
		if (UI != null)
		{
			ModNotif = UI.DialogManager.CreateDialog<UserModNotif>("UserModNotif");
			if (ModNotif != null)
			{
				ModNotif.CloseOnReload = true;
				ModNotif.gameObject.SetActive(false);
				ModNotif.transform.localPosition = new Vector3(0f, 0f, -388.2f);
			}
		}
		TK2DCamera = Camera.main.GetComponent<tk2dCamera>();
		// Example: a native width of 960 with an orthographic size of 48 gives pages 20 units
		// apart. This must be set before BuildPages, which places pages with it.
		PageUnitWidth = TK2DCamera.nativeResolutionWidth / TK2DCamera.CameraSettings.orthographicSize;
		InitProgressives();
		// The cross-promo dialog is queued at most once per user, because the seen flag is set
		// before the dialog is created.
		if (UserManager.Instance.GetExperiment("XPromoLobbyDialog") != 0 && CrossPromoDialog.CrossPromoImage != null && !UserManager.Instance.HasSeenCrossPromoDialog)
		{
			UserManager.Instance.HasSeenCrossPromoDialog = true;
			CrossPromoDialog crossPromoDialog = UI.DialogManager.CreateDialog<CrossPromoDialog>("XPromoDialog");
			crossPromoDialog.Init("XPromoLobbyDialog");
			UI.DialogManager.Queue(crossPromoDialog, false);
		}
		BuildPages();
		// Created after BuildPages but before the bonus timer coroutine starts, since
		// CanCollectDailyBonus calls WheelMachine.CanSpin in wheel mode.
		WheelMachine = new LobbyDailyBonusWheelMachine(GameConfig.Instance.WheelRewards, GameConfig.Instance.WheelRewardPayouts, null, UserManager.Instance.User);
		if (Music != null)
		{
			BackgroundMusic = SlotsAudioManager.Instance.Loop(Music, 1f, 0f, 5f);
			// Muted music still plays at volume zero, so OnMusicToggled can later restore it just
			// by setting the volume.
			if (UserManager.Instance.User.MuteMusic && BackgroundMusic)
			{
				BackgroundMusic.volume = 0f;
			}
		}
		double expMultiplier = UserManager.Instance.GetExpMultiplier("None");
		// The XP badge appears only when a multiplier above 1.0 is active.
		if (expMultiplier > 1.0)
		{
			GameObject badgeObject = Resources.Load<GameObject>("DialogPrefabs/ExpBadge");
			if (badgeObject != null)
			{
				Transform attachPoint = LevelView.transform.Find("XPAttach");
				badgeObject = Util.InstantiateOnParent(badgeObject, attachPoint);
				ExpBadge expBadge = badgeObject.GetComponent<ExpBadge>();
				expBadge.Init(expMultiplier);
			}
		}
		if (CreditView != null)
		{
			CreditView.ListenForChanges(UserManager.Instance.User);
		}
		if (LevelView != null)
		{
			LevelView.ListenForChanges(UserManager.Instance.User);
		}
		if (DailyBonusButton != null)
		{
			DailyBonusButton.OnClick += BonusButton_OnClick;
		}
		if (NextPageButton != null)
		{
			NextPageButton.OnClick += NextPageButton_OnClick;
		}
		if (PrevPageButton != null)
		{
			PrevPageButton.OnClick += PrevPageButton_OnClick;
		}
		if (MenuButton != null)
		{
			MenuButton.OnClick += OnMenuButtonClick;
		}
		if (ChallengeButton != null)
		{
			ChallengeButton.OnClick += OnChallengeButtonClick;
		}
		if (Carousel != null)
		{
			if (UserManager.Instance.GetExperiment("LobbyCarousel") == 0)
			{
				Carousel.gameObject.SetActive(false);
			}
			else
			{
				Carousel.OnCrossPromoClick = delegate(CrossPromotion promo)
				{
					TriggerCrossPromo(promo, null);
				};
				// Shifts are checked in list order, and the first one whose AspectMinimum is at or
				// above the screen's aspect ratio is applied. Example: on a 1.33 screen with
				// thresholds 1.4 then 1.6, only the 1.4 entry's amount is applied. Shift needs
				// AllPages, which BuildPages filled above.
				CarouselConfig config = PlatformConstants.GetConfig<CarouselConfig>();
				if (config != null && config.Shifts != null)
				{
					float aspectRatio = (float)Screen.width / Screen.height;
					foreach (CarouselConfig.ShiftAmount shift in config.Shifts)
					{
						if (aspectRatio <= shift.AspectMinimum)
						{
							Shift(shift.Amount);
							break;
						}
					}
				}
			}
		}
		if (OfferWallButton != null)
		{
			// The offer wall button is hidden on every start.
			OfferWallButton.gameObject.SetActive(false);
		}
		// RateAppTimerText stays null without a rate-app config, and that null makes
		// UpdateDailyBonusButtonState skip all of its rate-app handling.
		if (RateAppPostBonusUI != null && PlatformConstants.GetConfig<RateAppConfig>() != null)
		{
			Transform timerTextTransform = RateAppPostBonusUI.transform.Find("Text");
			if (timerTextTransform != null)
			{
				RateAppTimerText = timerTextTransform.GetComponent<tk2dTextMesh>();
			}
			RateAppPostBonusUI.OnClick += delegate
			{
				UI.DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1");
			};
		}
		if (BackgroundShimmerVFX != null)
		{
			// Six reusable shimmer objects are created hidden, and UpdateLobbyVFX shows and hides
			// them once a second, starting one second from now.
			VFXShimmerPool = new GameObject[6];
			for (int i = 0; i < VFXShimmerPool.Length; i++)
			{
				GameObject shimmer = UnityEngine.Object.Instantiate(BackgroundShimmerVFX);
				shimmer.SetActive(false);
				VFXShimmerPool[i] = shimmer;
			}
			InvokeRepeating("UpdateLobbyVFX", 1f, 1f);
		}
		// The player is requested only when the tournament manager is neither ready nor already
		// initializing, so no second request is started.
		if (!PersistedLogicManager.Instance.TournamentManger.Ready && !PersistedLogicManager.Instance.TournamentManger.InializingUser)
		{
			PersistedLogicManager.Instance.TournamentManger.GetPlayer();
		}
		// Paired with the unsubscribe in OnDisable.
		AdManager.Instance.OnCreditsRedeemed += Ads_OnCreditsRedeemed;
		// Counts dialogs already queued so the VIP match dialog below is held back when the
		// startup queue is busy.
		int queuedDialogCount = UI.DialogManager.GetQueuedDialogs().Count;
		GameEvent activeEvent = GameEventManager.Instance.ActiveEvent;
		var dates = UserManager.Instance.User.Dates;
		
		if (activeEvent != null)
		{
			var key = activeEvent.GetDialogSeenKey();
			// The event dialog shows if it was never seen or was last seen at least four hours
			// ago. It is counted at once, although LoadGameEventDialog queues it only after its
			// image downloads.
			if (!dates.ContainsKey(key) ||  (DateTime.Now - dates[key]).TotalHours >= 4 )
			{
				UnityRunner.Instance.StartCoroutine(LoadGameEventDialog(activeEvent));
				queuedDialogCount++;
			}
		}
		
		// Shown at most once per user, and only when fewer than two dialogs, including a pending
		// event dialog, are queued.
		if (queuedDialogCount < 2 && UserManager.Instance.GetExperiment("VIPMatch") > 0 && !UserManager.Instance.User.HasFlag("SeenVIPMatchDialog"))
		{
			VIPMatchDialog dialog = UI.DialogManager.CreateDialog<VIPMatchDialog>("VIPMatchDialog");
			UI.DialogManager.Queue(dialog, false);
			UserManager.Instance.User.SetFlag("SeenVIPMatchDialog");
		}
		IncentiveManager.Instance.FlushAndCreateEventStartIncentive();
		if (ChallengeButton != null)
		{
			ChallengeButton.gameObject.SetActive(ChallengeManager.Instance.ActiveChallenge != null);
			StartCoroutine(UpdateChallengeTimer());
		}
		StartCoroutine(UpdateDailyBonusTimer());
		PostStart();
		int rememberLobbyExperiment = UserManager.Instance.GetExperiment("RememberLobbyPosition");
		if (rememberLobbyExperiment == 1 && UserManager.Instance.User.LobbyPositionSaved)
		{
			// Restores the horizontal position saved by OnCardClick, so returning from a slot
			// lands on the same page. This runs last, after PostStart.
			PageContainer.position = new Vector3((float)UserManager.Instance.User.LastLobbyPosition, PageContainer.position.y, PageContainer.position.z);
		}
	}

	public override void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			UILogic uiLogic = UnityEngine.Object.FindObjectOfType<UILogic>();
			if (uiLogic != null && !uiLogic.HasDialogBlock())
			{
				// Back from lobby -1 sets the lobby to 1 and reloads the loader scene. From any
				// other lobby, Back asks for confirmation before quitting. Nothing happens while a
				// dialog blocks input.
				if (UserManager.Instance.User.CurrentLobby == -1)
				{
					UserManager.Instance.User.CurrentLobby = 1;
					Application.LoadLevel("LobbyLoader");
				}
				else
				{
					GenericDialog genericDialog = uiLogic.DialogManager.CreateDialog<GenericDialog>("GenericDialog");
					genericDialog.Init("Quit Game", "Are you sure?", delegate
					{
						Application.Quit();
					}, true, true);
					uiLogic.DialogManager.Queue(genericDialog, false);
				}
			}
		}
	}

	private void OnDisable()
	{
		AdManager.Instance.OnCreditsRedeemed -= Ads_OnCreditsRedeemed;
	}

	private void OnMusicToggled()
	{
		if (BackgroundMusic != null)
		{
			BackgroundMusic.volume = (UserManager.Instance.User.MuteMusic ? 0f : 1f);
		}
	}

	private void OnMenuButtonClick()
	{
		StatsManager.Instance.QuickEvent("optionsClick");
		// The menu dialog's sound setting changes are routed to OnMusicToggled, which reapplies
		// the mute flag to the lobby music.
		MenuDialog menuDialog = UI.OpenMenu("lobby");
		menuDialog.OnSoundSettingsChanged += OnMusicToggled;
	}

	private void OnChallengeButtonClick()
	{
		if (ChallengeManager.Instance.ActiveChallenge != null)
		{
			TimedChallengeDialog timedChallengeDialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog");
			timedChallengeDialog.Init(ChallengeManager.Instance.ActiveChallenge, "lobby");
		}
	}

	/// <summary>
	/// The seen time is recorded only after a successful download, so a failed image leaves the
	/// event eligible again on the next lobby start.
	/// </summary>
	private IEnumerator LoadGameEventDialog(GameEvent ev)
	{
		WWW www = new WWW(ev.ImageURL);
		yield return www;
		if (string.IsNullOrEmpty(www.error) && www.texture != null)
		{
			GameEventDialog gameEventDialog = UI.DialogManager.CreateAndQueueDialog<GameEventDialog>("GameEventDialog");
			gameEventDialog.Init(ev, www.texture);
			UserManager.Instance.User.Dates[ev.GetDialogSeenKey()] = DateTime.Now;
		}
	}

	private void RedeemedCreditsDialog_OnClose()
	{
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f);
	}

	/// <summary>
	/// Queues a dialog for ad-redeemed credits, and closing that dialog plays the roll-up sound.
	/// </summary>
	private void Ads_OnCreditsRedeemed(float credits)
	{
		UILogic uiLogic = (UILogic)UnityEngine.Object.FindObjectOfType(typeof(UILogic));
		RedeemedCreditsDialog redeemedCreditsDialog = uiLogic.DialogManager.CreateDialog<RedeemedCreditsDialog>("RedeemCreditsDialog");
		redeemedCreditsDialog.Init(credits);
		redeemedCreditsDialog.OnClose += RedeemedCreditsDialog_OnClose;
		uiLogic.DialogManager.Queue(redeemedCreditsDialog, false);
	}

	private void InitProgressives()
	{
		// Clears the machine filter on every lobby start, then starts or suspends jackpot resets
		// based on whether any progressive configs exist, but only in experiment group 1.
		PersistedLogicManager.Instance.SetMachineFilter(string.Empty);
		if (UserManager.Instance.GetExperiment("Progressive") == 1)
		{
			if (GameConfig.Instance.ProgressiveJackpotConfigs.Count > 0)
			{
				PersistedLogicManager.Instance.StartJackpotResetLogic();
			}
			else
			{
				PersistedLogicManager.Instance.SuspendJackpotResetLogic();
			}
		}
	}

	private bool CanShowWatchToEarn()
	{
		return AdManager.Instance.IncentAdManager.EligableForWatchToEarn() && AdManager.Instance.IncentAdManager.HasAd;
	}

	/// <summary>
	/// Never ends on its own. Each second it makes the challenge button's visibility match whether
	/// a challenge is active, and rewrites the countdown only when the formatted text changes, so
	/// Commit is not called needlessly.
	/// </summary>
	private IEnumerator UpdateChallengeTimer()
	{
		while (true)
		{
			if (ChallengeButton != null)
			{
				bool currentState = ChallengeButton.gameObject.activeSelf;
				bool targetState = ChallengeManager.Instance.ActiveChallenge != null;
				if (currentState != targetState)
				{
					ChallengeButton.gameObject.SetActive(targetState);
				}
			}
			if (ChallengeCountdownText != null && ChallengeManager.Instance.ActiveChallenge != null)
			{
				string remaining = ChallengeManager.Instance.FormatRemainingTime(ChallengeManager.Instance.ActiveChallenge);
				if (remaining != ChallengeCountdownText.text)
				{
					ChallengeCountdownText.text = remaining;
					ChallengeCountdownText.Commit();
				}
			}
			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Refreshes the bonus button each second until the bonus can be collected, then updates it
	/// once more and ends. Collecting or spinning starts it again for the next cooldown.
	/// </summary>
	private IEnumerator UpdateDailyBonusTimer()
	{
		while (!CanCollectDailyBonus())
		{
			UpdateDailyBonusButtonState();
			yield return new WaitForSeconds(1f);
		}
		UpdateDailyBonusButtonState();
	}

	/// <summary>
	/// Runs the event-badge update first, then picks between three states: collectable ("Ready"),
	/// watch-to-earn available ("Get Credits"), or cooling down with a countdown. The bounce and
	/// glow run in the first two states and stop in the third.
	/// </summary>
	private void UpdateDailyBonusButtonState()
	{
		HourlyBonusModifier active = Modifier.GetActive<HourlyBonusModifier>();
		// With no active hourly modifier, both multipliers are 1.0, which every comparison below
		// treats as "no event".
		double cooldownMultiplier = (active != null) ? active.CooldownMultiplier : 1.0;
		double creditsMultiplier = (active != null) ? active.CreditsMultiplier : 1.0;
		UpdateDailyBonusEventState(cooldownMultiplier, creditsMultiplier);
		if (CanShowWatchToEarn() || CanCollectDailyBonus())
		{
			if (DailyBonusBounce == null)
			{
				DailyBonusBounceStartingPosition = DailyBonusImage.transform.parent.localPosition;
				// An endlessly looping bounce that moves up one unit, drops back one unit and then
				// waits a second, so each cycle ends where it began. It is built only once while
				// it is non-null.
				DailyBonusBounce = new Sequence(new SequenceParms().Loops(-1));
				DailyBonusBounce.Append(HOTween.To(DailyBonusImage.transform.parent, 0.3f, new TweenParms().Prop("localPosition", new Vector3(0f, 1f, 0f), true).Ease(EaseType.EaseOutQuad)));
				DailyBonusBounce.Append(HOTween.To(DailyBonusImage.transform.parent, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0f, -1f, 0f), true).Ease(EaseType.EaseOutBounce)));
				DailyBonusBounce.AppendInterval(1f);
				DailyBonusBounce.Play();
			}
			if (DailyBonusVFX != null && !DailyBonusVFX.activeSelf)
			{
				DailyBonusVFX.SetActive(true);
			}
			DailyBonusEventDescription.gameObject.SetActive(true);
			DailyBonusTimerSprite.SetActive(false);
		}
		if (!CanCollectDailyBonus())
		{
			if (CanShowWatchToEarn())
			{
				if (!sentWTEStat)
				{
					sentWTEStat = true;
					AdManager.Instance.LogEvent("watchToEarnButtonImpression", "lobby");
				}
				DailyBonusImage.SetSprite("videobonusbutton");
				DailyTitleSprite.SetSprite("watchtoearn");
				DailyBonusText.text = "Get Credits";
				// Returns early so the default bonus sprites set at the end are not applied over
				// the video sprites.
				return;
			}
			if (DailyBonusButtonSprite.gameObject.activeSelf)
			{
				DailyBonusButtonSprite.gameObject.SetActive(false);
			}
			if (DailyBonusBounce != null)
			{
				DailyBonusBounce.Kill();
				DailyBonusBounce = null;
				DailyBonusImage.transform.parent.localPosition = DailyBonusBounceStartingPosition;
			}
			if (DailyBonusVFX != null && DailyBonusVFX.activeSelf)
			{
				DailyBonusVFX.SetActive(false);
			}
			User user = UserManager.Instance.User;
			DateTime bonusReadyTime = user.LastCollection + TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);
			TimeSpan bonusWait = bonusReadyTime - DateTime.Now;
			// The countdown text shows the minute and second fields of the remaining wait as two
			// digits each, for example 04:07.
			string bonusWaitText = string.Format("{1:00}:{2:00}", bonusWait.Hours, bonusWait.Minutes, bonusWait.Seconds);
			DailyBonusTimerSprite.SetActive(true);
			DailyBonusText.text = bonusWaitText;
			if (RateAppTimerText != null)
			{
				bool isCanShow = RateAppDialogV2.CanShowFromMultiplier(100.0);
				if (isCanShow)
				{
					// While the rate-app prompt shows, it takes the place of the bonus image when
					// no event is active, or of the event description when one is.
					if (DailyBonusImage.gameObject.activeSelf && cooldownMultiplier == 1.0 && creditsMultiplier == 1.0)
					{
						DailyBonusImage.gameObject.SetActive(false);
					}
					else if (DailyBonusEventDescription.gameObject.activeSelf)
					{
						DailyBonusEventDescription.gameObject.SetActive(false);
					}
					if (!RateAppPostBonusUI.gameObject.activeSelf)
					{
						RateAppPostBonusUI.gameObject.SetActive(true);
					}
				}
				else
				{
					if (!DailyBonusImage.gameObject.activeSelf && cooldownMultiplier == 1.0 && creditsMultiplier == 1.0)
					{
						DailyBonusImage.gameObject.SetActive(true);
					}
					else if (!DailyBonusEventDescription.gameObject.activeSelf)
					{
						DailyBonusEventDescription.gameObject.SetActive(true);
					}
					if (RateAppPostBonusUI.gameObject.activeSelf)
					{
						RateAppPostBonusUI.gameObject.SetActive(false);
					}
				}
				RateAppTimerText.text = bonusWaitText;
			}
		}
		else
		{
			if (!DailyBonusButtonSprite.gameObject.activeSelf)
			{
				DailyBonusButtonSprite.gameObject.SetActive(true);
			}
			DailyBonusText.text = "Ready";
			if (!DailyBonusImage.gameObject.activeSelf && cooldownMultiplier == 1.0 && creditsMultiplier == 1.0)
			{
				DailyBonusImage.gameObject.SetActive(true);
			}
			if (RateAppPostBonusUI != null && RateAppPostBonusUI.gameObject.activeSelf)
			{
				RateAppPostBonusUI.gameObject.SetActive(false);
			}
		}
		DailyBonusImage.SetSprite("DailyBonusButton");
		DailyTitleSprite.SetSprite("DailyBonus");
	}

	/// <summary>
	/// Stores each multiplier that differs from 1.0 as a user resource and removes the resource
	/// once it returns to 1.0. It also shows the event badge and picks its icon: both multipliers
	/// give the double badge, otherwise the time or credits badge.
	/// </summary>
	private void UpdateDailyBonusEventState(double cooldownMultiplier, double creditsMultiplier)
	{
		if (cooldownMultiplier != 1.0)
		{
			UserManager.Instance.User.SetResource("DailyBonusTimeMultiplier", cooldownMultiplier);
		}
		else if (UserManager.Instance.User.Resources.ContainsKey("DailyBonusTimeMultiplier"))
		{
			UserManager.Instance.User.Resources.Remove("DailyBonusTimeMultiplier");
		}
		if (creditsMultiplier != 1.0)
		{
			UserManager.Instance.User.SetResource("DailyBonusCreditMultiplier", creditsMultiplier);
		}
		else if (UserManager.Instance.User.Resources.ContainsKey("DailyBonusCreditMultiplier"))
		{
			UserManager.Instance.User.Resources.Remove("DailyBonusCreditMultiplier");
		}
		if (cooldownMultiplier != 1.0 || creditsMultiplier != 1.0)
		{
			// Description and image are swapped only when the root is first shown, so later ticks
			// don't override the rate-app toggling.
			if (!DailyBonusEventRoot.gameObject.activeSelf)
			{
				DailyBonusEventRoot.gameObject.SetActive(true);
				DailyBonusEventDescription.gameObject.SetActive(true);
				DailyBonusImage.gameObject.SetActive(false);
			}
			if (cooldownMultiplier != 1.0 && creditsMultiplier != 1.0)
			{
				DailyBonusEventIcon.SetSprite("BonusDoubleBumpBadge");
			}
			else if (cooldownMultiplier != 1.0)
			{
				DailyBonusEventIcon.SetSprite("BonusBumpTimeBadge");
			}
			else if (creditsMultiplier != 1.0)
			{
				DailyBonusEventIcon.SetSprite("BonusBumpCreditsBadge");
			}
		}
		else if (DailyBonusEventRoot.gameObject.activeSelf)
		{
			DailyBonusEventRoot.gameObject.SetActive(false);
			DailyBonusImage.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Collecting takes priority, and watch-to-earn is offered only while the bonus is not yet
	/// collectable.
	/// </summary>
	private void BonusButton_OnClick()
	{
		if (CanCollectDailyBonus())
		{
			DailyBonusButton_OnClick();
		}
		else if (CanShowWatchToEarn())
		{
			OnWatchToEarnClick();
		}
	}

	private void OnWatchToEarnClick()
	{
		WatchToEarnDialog watchToEarnDialog = UI.DialogManager.CreateDialog<WatchToEarnDialog>("WatchToEarnDialog");
		watchToEarnDialog.Init("lobby", true);
		UI.DialogManager.Queue(watchToEarnDialog, false);
	}

	private void DailyBonusButton_OnClick()
	{
		if (!CanCollectDailyBonus())
		{
			return;
		}
		
		// In coin mode the bonus is paid at once. Any other bonus type opens the wheel instead.
		if (GameConfig.Instance.ManagedGameConfig.DailyBonusType == "CollectCoin")
		{
			User user = UserManager.Instance.User;
			Engine.Resource resource = user.CollectBonus();
			// Saved straight after collection, then again after the VIP credit is added below.
			UserManager.Instance.Save(true);
			if (resource != null)
			{
				StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "dailyBonus", resource.Count);
				StatsManager.Instance.LogEvent("collectDailyBonus", new Dictionary<string, object>
				{
					{
						"playerLevel",
						user.Level.LevelNum.ToString()
					},
					{
						"credits",
						resource.Count.ToString()
					}
				}, false, 0L, true);
				if (DailyBonusAnimationPrefab)
				{
					UnityEngine.Object.Instantiate(DailyBonusAnimationPrefab, DailyBonusCoinEmitter.transform.position, Quaternion.identity);
					SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f);
				}
				double bonusCredits = user.DailyBonusCreditBuff;
				// The base portion is the collected count minus the credit buff. Example: 1200
				// collected with a 200 buff gives a base of 1000. With a 10 percent VIP tier that
				// adds 100, so the flyups read "+1000 Credits" and "+300 Bonus". Math.Round uses
				// banker's rounding at .5.
				double amt = resource.Count - bonusCredits;
				FlyupText flyupText = UnityEngine.Object.Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
				if (flyupText != null)
				{
					flyupText.Fire("+" + amt + " Credits", new Vector3(240.0954f, -164.8704f, 412f));
				}
				VIPConfig config = PlatformConstants.GetConfig<VIPConfig>();
				VIPTier vipTier = config.Tiers[VIPUserEx.CalculateVIPTier(user, config.Tiers)];
				double vipBonus = Math.Round(amt * vipTier.DailyBonusPercent);
				user.Credits += vipBonus;
				bonusCredits += vipBonus;
				UserManager.Instance.Save(true);
				if (bonusCredits > 0.0)
				{
					FlyupText bonusFlyupText = UnityEngine.Object.Instantiate(FlyupTextPrefab, Vector3.zero, Quaternion.identity) as FlyupText;
					bonusFlyupText.Fire("+" + bonusCredits + " Bonus", new Vector3(240.0954f, -140f, 412f));
				}
				// Win points are granted when the current balance minus the collected count is
				// below the level's low-balance threshold.
				if (user.Credits - resource.Count < user.Level.LowBalanceThreshold0)
				{
					user.GrantWinPoints(user.Level.WinPointsOnCollect);
				}
				IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
				UserManager.Instance.SetQuestResource("Daily_Bonus_Collected", 1.0, true);
				// Restarts the countdown loop, which ended when the bonus became collectable.
				StartCoroutine(UpdateDailyBonusTimer());
				ChallengeManager.Instance.OnCollectHourly();
			}
		}
		else
		{
			// The wheel is created once, and later clicks only show it again, so its handlers are
			// not subscribed twice.
			if (WheelInstance == null)
			{
				WheelInstance = UnityEngine.Object.Instantiate(LobbyWheelPrefab);
				WheelInstance.transform.SetParent(WheelContainer.transform, false);
				WheelInstance.UpdatePayouts(WheelMachine.GetPayoutMap());
				if (WheelInstance.CreditView != null)
				{
					WheelInstance.CreditView.ListenForChanges(UserManager.Instance.User);
				}
				WheelInstance.OnSpinClick += OnWheelSpinClick;
				WheelInstance.BackToLobbyButton.OnClick += OnBackToLobbyClick;
			}
			if (UIContainer != null)
			{
				// The lobby UI is hidden while the wheel is shown and shown again by
				// OnBackToLobbyClick.
				UIContainer.SetActive(false);
			}
			WheelInstance.gameObject.SetActive(true);
		}
	}

	private bool CanCollectDailyBonus()
	{
		if (GameConfig.Instance.ManagedGameConfig.DailyBonusType == "CollectCoin")
		{
			User user = UserManager.Instance.User;
			// Collectable only once strictly more than the bonus duration has passed since the
			// last collection.
			return DateTime.Now - user.LastCollection > TimeSpan.FromMinutes(user.DailyBonusMinuteDuration);
		}
		return WheelMachine.CanSpin();
	}

	private void OnBackToLobbyClick()
	{
		if (UIContainer != null)
		{
			UIContainer.SetActive(true);
		}
		WheelInstance.gameObject.SetActive(false);
	}

	private void OnWheelSpinClick(LobbyWheel wheel)
	{
		// Clicks are ignored unless the wheel is idle, so a spin can't start during an animation.
		if (!wheel.IsIdle)
		{
			return;
		}
		
		if (WheelInstance.CreditView != null)
		{
			// The wheel's credit display is paused so the new balance isn't shown before the wheel
			// stops. Every path must resume it: here when no result is returned, otherwise in
			// SpinWheel.
			WheelInstance.CreditView.PauseUpdates();
		}
		
		LobbyWheelResult lobbyWheelResult = WheelMachine.Spin();
		
		if (lobbyWheelResult == null)
		{
			if (WheelInstance.CreditView != null)
			{
				WheelInstance.CreditView.ResumeUpdates();
			}
			return;
		}
		StatsManager.Instance.QuickEvent("collectDailyBonus");
		IncentiveManager.Instance.FlushAndCreateDailyBonusIncentive();
		UserManager.Instance.User.Stats.TrackInflow("wheel", lobbyWheelResult.CreditGain);
		StartCoroutine(SpinWheel(WheelInstance, lobbyWheelResult));
		StartCoroutine(UpdateDailyBonusTimer());
	}

	/// <summary>
	/// Waits out the start-up phase, stops on the result's reward type, waits until idle, then
	/// after two seconds lets the credit view show the gain. Four seconds later it returns to the
	/// lobby.
	/// </summary>
	private IEnumerator SpinWheel(LobbyWheel wheel, LobbyWheelResult result)
	{
		WheelInstance.StartSpin();
		while (wheel.IsStarting)
		{
			yield return null;
		}
		wheel.StopAtReward(result.WheelReward.RewardType);
		while (!wheel.IsIdle)
		{
			yield return null;
		}
		yield return new WaitForSeconds(2f);
		if (wheel.CreditView != null)
		{
			wheel.CreditView.ResumeUpdates();
		}
		yield return new WaitForSeconds(4f);
		OnBackToLobbyClick();
	}

	protected void OnCardClick(LobbyCard card)
	{
		// Cards with a bundle must be DownloadableLobbyCard instances, because of the cast below.
		// The page position is saved first so Start can restore it.
		if (card.Bundle != null)
		{
			UserManager.Instance.User.LastLobbyPosition = PageContainer.position.x;
			UserManager.Instance.User.LobbyPositionSaved = true;
			TransitionToSlot(card.Bundle, (DownloadableLobbyCard)card);
		}
	}

	protected override string GetPromoImageURL(CrossPromotion promo)
	{
		return promo.ClassicLobbyURL;
	}

	public override void ShowPromoImage(CrossPromotion promo, Texture2D image)
	{
		if (Carousel != null)
		{
			Carousel.SetCrossPromoImage(promo, image);
		}
		// The offset pushes pages built later to the right, and Shift(12) moves pages that already
		// exist by the same amount, leaving room for the card at local x -14.
		PageOffset += 12f;
		GameObject original = Resources.Load<GameObject>("DialogPrefabs/CrossPromoLobbyCard");
		GameObject promoCard = UnityEngine.Object.Instantiate(original);
		promoCard.transform.parent = PageContainer;
		tk2dSprite cardSprite = promoCard.GetComponent<tk2dSprite>();
		// Builds a one-sprite collection from the downloaded texture, covering the whole image
		// with its anchor at the centre.
		tk2dSpriteCollectionData spriteCollection = tk2dSpriteCollectionData.CreateFromTexture(image, tk2dSpriteCollectionSize.Default(), new string[]
		{
			"Image"
		}, new Rect[]
		{
			new Rect(0f, 0f, image.width, image.height)
		}, new Vector2[]
		{
			new Vector2(image.width / 2f, image.height / 2f)
		});
		cardSprite.SetSprite(spriteCollection, "Image");
		promoCard.transform.localScale = Vector3.one;
		promoCard.transform.localPosition = new Vector3(-14f, 0f, -0.50f);
		Shift(12);
		tk2dUIItem cardButton = promoCard.GetComponent<tk2dUIItem>();
		if (cardButton != null)
		{
			cardButton.OnClick += delegate
			{
				TriggerCrossPromo(promo, null);
			};
		}
	}

	/// <summary>
	/// Returns true only when the sweetener card was added. With the carousel experiment set to 1
	/// no card is added.
	/// </summary>
	public override bool ShowPurchaseSweetenerImage()
	{
		if (UserManager.Instance.GetExperiment("LobbyCarousel") == 1)
		{
			return false;
		}
		
		bool result = false;
		
		if (UserManager.Instance.GetExperiment("purchase_sweetener") > 0 && UserManager.Instance.GetExperiment("purchase_sweetener_banner") > 0)
		{
			PageOffset += 12f;
			GameObject original = Resources.Load<GameObject>("DialogPrefabs/CrossPromoLobbyCard");
			GameObject promoCard = UnityEngine.Object.Instantiate(original);
			promoCard.transform.parent = PageContainer;
			tk2dSprite cardSprite = promoCard.GetComponent<tk2dSprite>();
			cardSprite.SetSprite(PurchaseSweetenerCollection, "lobbycard_purchasesweetener");
			promoCard.transform.localScale = Vector3.one;
			promoCard.transform.localPosition = new Vector3(-14f, 0f, -0.50f);
			Shift(12);
			tk2dUIItem cardButton = promoCard.GetComponent<tk2dUIItem>();
			if (cardButton != null)
			{
				cardButton.OnClick += delegate
				{
					PurchaseSweetenerDialog purchaseSweetenerDialog = UI.DialogManager.CreateDialog<PurchaseSweetenerDialog>("PurchaseSweetenerDialog");
					purchaseSweetenerDialog.init("LobbyClick");
					UI.DialogManager.Queue(purchaseSweetenerDialog, false);
					StatsManager.Instance.LogEvent("LobbyBannerClick", new Dictionary<string, object>
					{
						{
							"Source",
							"mysterySpins"
						}
					}, false, 0L, false);
				};
			}
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Moves every built page sideways in local space by the given amount. AllPages must already be
	/// filled by BuildPages.
	/// </summary>
	public void Shift(int amount)
	{
		foreach (LobbyPage lobbyPage in AllPages)
		{
			lobbyPage.transform.localPosition += new Vector3(amount, 0f, 0f);
		}
	}

	public override void ShowUserMod(UserMod userMod)
	{
		// Reuses the single notification dialog created in Start, and does nothing if it couldn't
		// be created.
		if (ModNotif == null)
		{
			return;
		}
		ModNotif.Text.text = userMod.Message;
		ModNotif.Text.Commit();
		if (UI != null)
		{
			UI.DialogManager.Queue(ModNotif, false);
		}
	}

	private void PrevPageButton_OnClick()
	{
		// Moves back only when the container is at least one page left of its start, so from the
		// first page nothing happens. AnimatingPage blocks overlapping relative tweens, which
		// would leave pages out of alignment.
		if (PageContainer.position.x <= -PageUnitWidth && !AnimatingPage)
		{
			AnimatingPage = true;
			HOTween.To(PageContainer, 0.2f, new TweenParms().Ease(EaseType.EaseOutQuad)
				.Prop("position", new Vector3(PageUnitWidth, 0f), true)
				.OnComplete(delegate
				{
					AnimatingPage = false;
				}));
		}
	}

	private void NextPageButton_OnClick()
	{
		// Moves forward unless the last page is already shown. Example: with 20-unit pages and 3
		// layouts, it stops once x is at or below -40.
		if (!(PageContainer.position.x <= -PageUnitWidth * (Layouts.Count - 1)) && !AnimatingPage)
		{
			AnimatingPage = true;
			HOTween.To(PageContainer, 0.2f, new TweenParms().Ease(EaseType.EaseOutQuad)
				.Prop("position", new Vector3(-PageUnitWidth, 0f), true)
				.OnComplete(delegate
				{
					AnimatingPage = false;
				}));
		}
	}

	/// <summary>
	/// Each tick shows one shimmer and hides the next one in the pool, so each shimmer stays up for
	/// five seconds. Example: with 20-unit pages the spacing is 4, and tick 7 shows shimmer 1 at x
	/// 12 and hides shimmer 2. PageUnitWidth must be at least 5, or the spacing is zero.
	/// </summary>
	private void UpdateLobbyVFX()
	{
		int shimmerIndex = VFXTick % VFXShimmerPool.Length;
		int nextShimmerIndex = (shimmerIndex + 1) % VFXShimmerPool.Length;
		int shimmerSpacing = (int)PageUnitWidth / 5;
		int shimmerSlot = VFXTick % shimmerSpacing;
		GameObject shimmer = VFXShimmerPool[shimmerIndex];
		Vector3 position = shimmer.transform.position;
		position.x = shimmerSlot * shimmerSpacing;
		shimmer.transform.position = position;
		shimmer.SetActive(true);
		shimmer = VFXShimmerPool[nextShimmerIndex];
		shimmer.SetActive(false);
		int pageIndex = VFXTick % AllPages.Length;
		if (AllPages[pageIndex] != null)
		{
			AllPages[pageIndex].ShineRandom();
		}
		if (GiftingVFX != null)
		{
			// Gifting glows on ticks 0 and 1 of every nine, and VIP glows on ticks 6 and 7, so the
			// two never glow together.
			GiftingVFX.SetActive(VFXTick % 9 < 2);
		}
		if (VIPVFX != null)
		{
			VIPVFX.SetActive((VFXTick + 3) % 9 < 2);
		}
		VFXTick++;
	}

	public override void EmitCoinDoobers()
	{
		if (CreditWinPrefab != null && CreditEmitter != null)
		{
			UnityEngine.Object.Instantiate(CreditWinPrefab, CreditEmitter.transform.position, Quaternion.identity);
		}
		if (SlotsAudioManager.Instance != null)
		{
			SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0f, -1f);
		}
	}

	public override void StopMusic()
	{
		if (BackgroundMusic != null)
		{
			BackgroundMusic.volume = 0f;
		}
	}

	public override void StartMusic()
	{
		OnMusicToggled();
	}

	public override void PauseCreditView()
	{
		CreditView.PauseUpdates();
	}

	public override void StartCreditView()
	{
		CreditView.ResumeUpdates();
	}

	/// <summary>
	/// Places page i at i times the page width plus PageOffset, so offsets added before this call
	/// carry into layout. The scroll length adds 20 units of margin. The button interval is one
	/// page's share of the scroll, for example 0.25 with four pages.
	/// </summary>
	public virtual void BuildPages()
	{
		AllPages = new LobbyPage[Layouts.Count];
		for (int i = 0; i < Layouts.Count; i++)
		{
			LobbyPage lobbyPage = UnityEngine.Object.Instantiate(LobbyPagePrefab);
			lobbyPage.transform.parent = PageContainer;
			lobbyPage.Populate(Layouts[i]);
			lobbyPage.transform.localPosition = new Vector3(i * PageUnitWidth + PageOffset, 0f, 0f);
			lobbyPage.transform.localScale = new Vector3(1f, 1f, 1f);
			lobbyPage.OnCardClick += OnCardClick;
			AllPages[i] = lobbyPage;
		}
		ScrollArea.ContentLength = Layouts.Count * PageUnitWidth + PageOffset + 20f;
		ScrollButtonInterval = 1f / Layouts.Count;
	}

	protected override void LoadCarousel()
	{
		// Populates only in carousel experiment group 1, as a coroutine over the bundle's carousel
		// items.
		if (UserManager.Instance.GetExperiment("LobbyCarousel") == 1 && Carousel != null)
		{
			StartCoroutine(Carousel.Populate(UserManager.Instance.User.LastBundleConfig.LobbyCarouselItems));
		}
	}
}
