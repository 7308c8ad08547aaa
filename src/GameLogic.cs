/*
 * Runs one slot-machine scene as a Unity component. Awake loads the game config if needed, and
 * Start reads the LoadTarget from the scene, builds the screens, picks the opening bet, queues
 * help, progressive or achievement dialogs and calls TieIntoUI. From then on UI events for spins,
 * bets, menu and lobby are routed to the SlotMachineView of CurrentScreen, with the chosen bet
 * kept in Bet. Transition, ShowTransitionDialog and CompleteTransition swap CurrentScreen among
 * the main, free-spin, bonus, progressive and double-or-nothing screens, with a flip, a colour
 * fade or an instant swap. OnDestroy undoes the UI subscriptions, saves the user and drops its
 * references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using UnityEngine;
using TriggerPoint = BGManager.TriggerPoint;

/// <summary>
/// Most handlers below reach the active view through
/// CurrentScreen.GetComponent&lt;SlotMachineView&gt;(), so they expect CurrentScreen to carry that
/// component.
/// </summary>
public class GameLogic : MonoBehaviour
{
	#region Events
	/// <summary>
	/// Raised by RaiseTransitionComplete once the new screen is visible and CurrentScreen points to
	/// it.
	/// </summary>
	public event EventHandler TransitionComplete;
	/// <summary>
	/// Raised while the screens are being swapped: under the full-opacity fade in
	/// SolidColorTransition, or just before the instant swap in CompleteTransition.
	/// </summary>
	public event EventHandler TransitionMidway;
	public event EventHandler<SlotSelectEventArgs> OnSlotSelected;
	/// <summary>
	/// Raised from the achievement dialog's lobby button and forwarded from the UI's own lobby
	/// event.
	/// </summary>
	public event EventHandler OnGotoLobby;
	/// <summary>
	/// Raised by UI_OnJumpToMachine before the next machine's scene is loaded.
	/// </summary>
	public event EventHandler OnDirectSlotJump;
	/// <summary>
	/// Forwarded unchanged from the slot UI's double-or-nothing button by UI_OnDoubleOrNothing.
	/// </summary>
	public event Action OnDoubleOrNothing;
	#endregion

	#region Properties
	public AchievementDialog AchievementDialog
	{
		get;
		set;
	}
	public bool InMachineProgressionEnabled { get; set; }


	public ScreenBehavior CurrentScreen { get; set; }
	/// <summary>
	/// Requires CurrentScreen to be set; it is dereferenced without a null check.
	/// </summary>
	public ScreenStateMachine CurrentScreenStateMachine
	{
		get
		{
			return CurrentScreen.GetStateMachine();
		}
	}
	/// <summary>
	/// Returns the machine of the first SlotMachineView in Screens, in array order, even when
	/// CurrentScreen is a different screen. Returns null when no entry is a SlotMachineView.
	/// </summary>
	public ISlotMachine CurrentSlotMachine
	{
		get
		{
			foreach (ScreenBehavior sb in Screens)
			{
				if (sb is SlotMachineView)
					return (sb as SlotMachineView).Machine;
			}
			return null;
		}
	}
	
	public bool SecondaryUIEnabled { get; set; }

	/// <summary>
	/// Set to false only by the achievement dialog's rules button, so that UIHelpClosed reopens the
	/// achievement dialog instead of the game. UIHelpClosed sets it back to true.
	/// </summary>
	private bool helpReturnsToGame = true;

	#endregion

	/// <summary>
	/// A machine is progressive only when the "Progressive" experiment value is exactly 1 and the
	/// game config has a progressive entry for that machine name.
	/// </summary>
	public static bool IsMachineProgressive(string machineName) 
	{
		bool progressiveABEnabled = UserManager.Instance.GetExperiment("Progressive") == 1;
		bool configExists = GameConfig.Instance.HasProgressiveConfigForMachine(machineName);
		return progressiveABEnabled && configExists;
	}

	/// <summary>
	/// True when any HighRollerConfig in the user's last bundle config has an Id equal to
	/// machineName. A null list gives false.
	/// </summary>
	public static bool IsHighRoller(string machineName) 
	{
		List<HighRollerConfig> hrConfig = UserManager.Instance.User.LastBundleConfig.HighRollerConfigs;
		if (hrConfig == null) 
		{
			return false;
		}
		HighRollerConfig config = hrConfig.FirstOrDefault(c => c.Id == machineName);
		return config != null;
	}

	/// <summary>
	/// MinQualifyingBet stays 0.0 unless Start loads a progressive config, so on other machines any
	/// bet of zero or more qualifies.
	/// </summary>
	public bool IsQualifyingBet 
	{
		get {
			return Bet >= MinQualifyingBet;
		}
	}
	

	/// <summary>
	/// Checks whether in progressive mode AND should be qualifying.
	/// Progessive and NonQualifying changes the UI to red mode.
	/// </summary>
	/// <param name="showToaster">If set to <c>true</c> show appropriate toaster.</param>
	public void ModifyProgressiveUI(bool showToaster)
	{
		// The toasters are shown only on request, and each branch hides the opposite toaster so
		// that only one is visible.
		if (IsQualifyingBet)
		{
			UI.CurrentSlotMachineUI.SetProgressiveUIColored();
			if (showToaster) 
			{
				UI.CurrentSlotMachineUI.ShowGreenProgressiveToaster();
				UI.CurrentSlotMachineUI.HideRedProgressiveToaster();
			}
		} 
		else 
		{
			UI.CurrentSlotMachineUI.SetProgressiveUIRed();
			if (showToaster) 
			{
				UI.CurrentSlotMachineUI.HideGreenProgressiveToaster();
				UI.CurrentSlotMachineUI.ShowRedProgressiveToaster(MinQualifyingBet);
			}
		}
	}



	#region Start/Init
	public GameObject ReelPrefab;
	public InMachineProgressMeter ProgressMeter;
	/// <summary>
	/// Start overwrites index 3 with the instantiated double-or-nothing screen, so the array needs
	/// at least four entries. CurrentSlotMachine, LookupScreen and the screen-hiding loops all
	/// iterate it.
	/// </summary>
	public ScreenBehavior[] Screens;
	public ScreenBehavior MainSlot;
	public ScreenBehavior FreeSpinSlot;
	public ScreenBehavior Bonus;
	public ScreenBehavior Progressive;
	public ScreenBehavior DoubleOrNothing;
	public ScreenBehavior DoubleOrNothingPrefab;
	public AudioClip EnterAudio;
	public BGManager Background;
	public tk2dSpriteCollectionData ArtSet;
	public UILogic UI;
	public float LargeNotifPosition;
	public SlotConfig CurrentPrimarySlotConfig;
	public bool SameScreenBonusRound;
	/// <summary>
	/// Replaced in Start with the progressive config's MinBet for progressive machines.
	/// </summary>
	public double MinQualifyingBet = 0.0;
	/// <summary>
	/// Lets the first Update with a ready UI push credits, win, bet and experience to the slot UI
	/// once.
	/// </summary>
	private bool initRequired = true;

	private bool showProgressiveDialogAfterHelp = false;

	private void Start()
	{
		StatsManager.Instance.QuickEvent( "Machine_Started" );
		// Find UI
		UI = (UILogic)FindObjectOfType(typeof(UILogic));
		tk2dUIManager.Instance.UICamera = UI.Camera;
		UI.Camera.gameObject.SetActive(true);
		// Create double or nothing screen/view
		DoubleOrNothing = (ScreenBehavior)Instantiate( DoubleOrNothingPrefab );
		// The prefab is instantiated and stored into Screens, so transitions and lookups treat it
		// like the other screens.
		Screens[ 3 ] = DoubleOrNothing;
		BaseBonusView.CreateBonusScreens( this );
		// Set default screen
		CurrentScreen = MainSlot;
		// Toggle off all screens
		ToggleVisibility( MainSlot, true );
		ToggleVisibility( Bonus, false );
		ToggleVisibility( Progressive, false  );
		ToggleVisibility( FreeSpinSlot, false );
		ToggleVisibility( DoubleOrNothing, false );

		// JumpToMachine creates this LoadTarget with the machine name, load type and high-roller
		// flag before loading the scene.
		LoadTarget target = (LoadTarget)FindObjectOfType( typeof( LoadTarget ) );
		PersistedLogicManager.Instance.SetMachineFilter( target.MachineName );

		// Read here, before any dialog can mark help as seen, and used further down to decide
		// whether the game starts hidden.
		var skip = UserManager.Instance.User.HasViewedHelpForMachine( target.MachineName );

		// High-roller machines get an achievement dialog, whose buttons are wired here.
		if (target.IsHighRoller && UI.AchievementsDialog != null) {
            AchievementDialog = Instantiate(UI.AchievementsDialog);
            this.AchievementDialog.Build(UserManager.Instance.User, GameConfig.Instance);
            // The UI is reactivated and the event raised only when something has subscribed to
            // OnGotoLobby.
            this.AchievementDialog.LobbyButton.OnClick += () => {
                if(OnGotoLobby != null) {
					UI.ActivateUI();
                    OnGotoLobby(this, EventArgs.Empty);
                }
            };
            // The flag is cleared before the help opens, so that closing help brings back this
            // dialog, which is then hidden.
            this.AchievementDialog.RulesButton.OnClick += () => {
				helpReturnsToGame = false;
                ShowHelpDialog();
				this.AchievementDialog.gameObject.SetActive(false);
            };
            this.AchievementDialog.PlayButton.OnClick += PlayButton_OnClick;
            this.AchievementDialog.OnInfoClick += AchievementInfo_OnClick;
            this.AchievementDialog.OnLockedClick += AchievementInfo_OnLockedClick;
        }

        bool isProgressive = GameLogic.IsMachineProgressive(target.MachineName);
		int betDefaultExperiment = UserManager.Instance.GetExperiment("BetDefault3");
		
		// When the "BetDefault3" experiment is 1, the bet is computed by GetDefaultBet and stored
		// through SetBet. Otherwise the user's saved bet is reused.
		if (betDefaultExperiment == 1) {
			Bet = UserManager.Instance.SetBet(GetDefaultBet());
		} else {
			Bet = UserManager.Instance.User.BetAmount;
		}
		// The returned amount is discarded. The call is made for its side effect of enabling or
		// disabling the bet up and down buttons for Bet.
		AdjustBet(0, Bet);

		if (isProgressive) {
			MinQualifyingBet = GameConfig.Instance.GetProgressiveConfigForMachine(target.MachineName).MinBet;
		}

		// make sure progressive ui setup correctly
		if (target.IsHighRoller) 
		{
			UI.CurrentSlotMachineUI.SetHighRollerUIState(true);
		} 
		else if (isProgressive)
		{
			double prevProgressiveBet = MinQualifyingBet;
			double[] betArray;

			// A current of 0 makes AdjustBet start from the user's stored BetAmount. The lower
			// entries are the one and two steps below the minimum qualifying bet. For bets 100,
			// 200, 500 and 1000 with a MinBet of 500, they are 200 and 100.
			if (IsQualifyingBet) 
			{
				double nextBet = AdjustBet(+1, 0);
				double prevBetA = AdjustBet(-1, prevProgressiveBet);
				double prevBetB = AdjustBet(-2, prevProgressiveBet);

				// put it in a nice order
				betArray = new double[] { prevBetB, prevBetA, Bet, nextBet > Bet ? nextBet : -1 };
			} 
			else 
			{
				// All three steps are measured from the minimum qualifying bet. With bets 100,
				// 200, 500 and 1000 and a MinBet of 500, the array becomes {100, 200, 500, 1000}.
				double nextBet = AdjustBet(+1, prevProgressiveBet);
				double prevBetA = AdjustBet(-1, prevProgressiveBet);
				double prevBetB = AdjustBet(-2, prevProgressiveBet);

				// fix when you dont have many levels
				if (prevBetB > Bet)
				{
					prevBetB = Bet;
				}

				// put it in a nice order
				betArray = new double[] { prevBetB, prevBetA, prevProgressiveBet, nextBet };
			}

			// if this hasnt ever happened, then show him the progressive thingy
			if (UI.CurrentSlotMachineUI.ShouldShowProgressiveBetDialog()) 
			{
				var pBetDlg = UI.DialogManager.CreateDialog<ProgressiveBetDialog>("ProgressiveBetDialog");
				pBetDlg.Init(target.MachineName, betArray, prevProgressiveBet, OnProgressiveBetSet);
				UI.DialogManager.Queue(pBetDlg, false);
				UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
				UI_OnDisplayingHelp();
			} 
			else 
			{
				// With no dialog to show, the current bet is applied at once so the progressive UI
				// colour and toaster match it.
				OnProgressiveBetSet(Bet);
			}
		}
		else 
		{
			UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
			// The machine-level UI is enabled only for full-lobby bundle configs.
			if (UserManager.Instance.User.LastBundleConfig.IsFullLobby()) {
				UI.CurrentSlotMachineUI.EnableMachineLevelUI(target.Rarity);
			}
		}

		// Assumes the state machine's current state is a GameState, since the cast is unchecked.
		GameStateMachine.Instance.Game = this;
		((GameState)GameStateMachine.Instance.CurrentState).TransitionComplete();
		UI.UIAdjustmentsAllowed = true;

		// Set defaults
		SecondaryUIEnabled = true;
		// Input stays blocked until a help close, play button or progressive bet choice sets Modal
		// back to Off.
		UI.Modal = ModalMode.Blocked;
		// Aspect ratios of 1.55 or less count as tablet. For example 1024×768 gives 1.33 (tablet)
		// and 1920×1080 gives 1.78 (not tablet).
		AdjustForAspectRatio( Screen.width / ( float )Screen.height <= 1.55 );
		TieIntoUI();

		// Unity cannot start a coroutine on an inactive GameObject, so the preload runs only when
		// this object is active.
		if(gameObject.activeInHierarchy) 
			StartCoroutine(AssetBundleManager.Instance.PreloadLoop(10, 30));

		// Hides the screen and UI when help has never been seen for this machine, and always for
		// high rollers.
		if( !skip || target.IsHighRoller ) {
			UI_OnDisplayingHelp();
		}
		
		UI.SetLargeNotifLocation(LargeNotifPosition);

		UserManager.Instance.CheckForCompletedAchievements();
		UserManager.Instance.CheckForCompleteQuests();
		UI.CurrentSlotMachineUI.ToggleDoubleOrNothing(false);
		UI.CurrentSlotMachineUI.ToggleWatchToEarn(false);

		// Looks ahead ten levels. When even that table has a single bet, the bet buttons are
		// disabled.
		var betsForLevel = CurrentSlotMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10);
		if (betsForLevel.Count == 1)
		{
			UI.CurrentSlotMachineUI.SetBetButtonStates(false);
		} else {
			UI.CurrentSlotMachineUI.SetBetButtonStates(true);
		}

		// lets play an intro?
		if(UnityEngine.Random.Range(0f, 1f) < 0.5f)
			SlotsAudioManager.Instance.Play(EnterAudio);

		// check if prog meter is active
		if (ProgressMeter != null && ProgressMeter.gameObject != null) {
			// The progress meter is used only when some payout's RewardType contains
			// "BonusFragment".
			InMachineProgressionEnabled = CurrentSlotMachine.Config.Payouts.Exists(p => p.RewardType.Contains("BonusFragment"));
			ProgressMeter.gameObject.SetActive(InMachineProgressionEnabled);
		} else {
			InMachineProgressionEnabled = false;
		}

		if (InMachineProgressionEnabled) 
		{
			ProgressMeter.Initialize(target.MachineName);
		}

		// maybe start the tournament dialog
		if( UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null ) {
			// The window is activated before StartTournament runs, then shown or hidden according
			// to CanShowTournamentUI.
			UI.TournamentWindow.gameObject.SetActive( true );
			UI.TournamentWindow.StartTournament( target.MachineName );
			UI.TournamentWindow.gameObject.SetActive( UILogic.CanShowTournamentUI( target.MachineName ) );
		}
		// Marks the UI as active, which Update and UI_OnTournamentSettingsChanged check before
		// showing the tournament window.
		UIActive = true;

		StatsManager.Instance.QuickEvent( "Machine_StartComplete" );
	}

	void AchievementInfo_OnClick(Engine.Config.Achievement achievement)
	{
		ShowAchievementInfoDialog(achievement);
	}
	void AchievementInfo_OnLockedClick()
	{
		this.AchievementDialog.ShowLockedDialog("Complete the current open trials to unlock more and gain rewards!");
	}	

	/// <summary>
	/// Closes the achievement dialog and returns to the game with input unblocked.
	/// </summary>
	void PlayButton_OnClick()
	{
		this.AchievementDialog.gameObject.SetActive(false);
		CurrentScreen.gameObject.SetActive(true);

		ActivateUI();
		UI.Modal = ModalMode.Off;
	}

	/// <summary>
	/// Stores the chosen bet and shows the matching progressive toaster. The game is shown here
	/// only when help was already seen; otherwise UIHelpClosed does it when help closes.
	/// </summary>
	public void OnProgressiveBetSet(double bet)
	{
		Bet = UserManager.Instance.SetBet(bet);
		this.ModifyProgressiveUI(true);

		if (UserManager.Instance.User.HasViewedHelpForMachine(CurrentSlotMachine.Config.Name)) {
			MainSlot.gameObject.SetActive(true);
			ActivateUI();
			UI.Modal = ModalMode.Off;
		}
	}

	public void ShowAchievementInfoDialog(Engine.Config.Achievement achievement, Action callback = null)
	{
		AchievementInfoDialog aid = UI.DialogManager.CreateDialog<AchievementInfoDialog>("AchievementInfo");
		aid.Build(achievement, UserManager.Instance.User);
		// A null callback adds no handler, since combining a delegate with null leaves it
		// unchanged.
		aid.OnClose += callback;
		UI.DialogManager.Queue(aid, false);
	}

	public void AdjustForAspectRatio(bool tablet)
	{
		UI.AdjustForAspectRatio(tablet);
	}
	#endregion

	#region Event Handlers

	/// <summary>
	/// A one-pixel texture that OnGUI stretches over the screen while FadeAlpha is above 0. Only
	/// SolidColorTransition creates and clears it.
	/// </summary>
	private Texture2D Fade;
	private float FadeAlpha = 1.0f;
	/// <summary>
	/// Snapshot objects made in StartFlipTransition and destroyed during EndFlipTransition's
	/// sequence.
	/// </summary>
	private GameObject flipOrig;
	private GameObject flipNext;
	/// <summary>
	/// The pending screen change, stored by ShowTransitionDialog and run by UITransitionConfirm.
	/// </summary>
	private Action TransitionApproveAction;
	/// <summary>
	/// UISpin ignores requests until Time.time passes this value.
	/// </summary>
	private float ValidSpinTime;
	private float lastSpinClick;
	/// <summary>
	/// spinDown and lastSpinClick let HoldSpin tell a long press from a tap.
	/// </summary>
	private bool spinDown;
	#endregion

	#region Exposed Methods

	/// <summary>
	/// Every subscription here has a matching removal in UntieFromUI, which OnDestroy calls. Any
	/// new subscription needs the same pairing, or the UI keeps calling into this destroyed
	/// component.
	/// </summary>
	private void TieIntoUI()
	{
		UI.OnUIMenuClicked += UI_UIMenuClicked;
		UI.OnUIQuestsClicked += UI_OnUIQuestsClicked;
		UI.OnLevelUpDialogClosed += UI_OnLevelUpDialogClosed;
		UI.OnUISpin += UISpin;
		UI.OnUISpin_Down += UISpin_Down;
		UI.OnUISpin_Up += UISpin_Up;
		UI.OnUIAddBet += UIAddBet;
		UI.OnUISubBet += UISubBet;
		UI.OnUIMaxBet += UIMaxBet;
		UI.OnUITransitionConfirm += UITransitionConfirm;
		UI.OnGotoLobby += UI_OnGotoLobby;
		UI.OnJumpToMachine += UI_OnJumpToMachine;
		UI.OnShakeScreen += UI_OnShakeScreen;
		UI.OnDisplayingHelp += UI_OnDisplayingHelp;
		UI.OnMusicPlayed += UI_OnMusicPlayed;
		UI.OnSoundSettingsChanged += UI_OnSoundSettingsChanged;
        UI.OnTournamentSettingsChanged += UI_OnTournamentSettingsChanged;
		UI.CurrentSlotMachineUI.OnDoubleOrNothing += UI_OnDoubleOrNothing;
		if (UI.CurrentSlotMachineUI.AchievementButton != null) {
			UI.CurrentSlotMachineUI.AchievementButton.OnClick += OnShowAchievements;
		}
		EnableHelpTrigger(true);

		AdManager.Instance.OnCreditsRedeemed += Instance_OnCreditsRedeemed;
		// Each slot view sends its doobers to the diamonds counter and builds its effects now that
		// the UI exists.
		foreach (ScreenBehavior sb in Screens) 
		{
			if (sb is SlotMachineView) {
				(sb as SlotMachineView).DooberTarget = UI.CurrentSlotMachineUI.LevelUI.Diamonds;
				(sb as SlotMachineView).BuildEffects ();
			}
		}
		// Makes the rate-app flow fire on the next lobby load.
		UI.RateAppFlow.ShouldFireOnLobbyLoad = true;
	}

	/// <summary>
	/// Looks up the UILogic again instead of using the UI field, then queues a dialog that reports
	/// the redeemed credits.
	/// </summary>
	private void Instance_OnCreditsRedeemed (float credits)
	{
		UILogic ui = (UILogic)FindObjectOfType(typeof(UILogic));
		var rcd = ui.DialogManager.CreateDialog<RedeemedCreditsDialog>("RedeemCreditsDialog");
		rcd.Init(credits);
		rcd.OnClose += ui.RedeemedCreditsDialog_OnClose;
		ui.DialogManager.Queue(rcd, false);
	}

	/// <summary>
	/// Returns without doing anything when the achievement UI, its "HelpTrigger" child or that
	/// child's tk2dUIItem is missing. Otherwise it adds or removes the click handler.
	/// </summary>
	private void EnableHelpTrigger(bool enabled)
	{
		if (UI.CurrentSlotMachineUI.AchievementUI == null) {
			return;
		}
		var helpTrigger = UI.CurrentSlotMachineUI.AchievementUI.transform.FindChild("HelpTrigger");
		if (helpTrigger == null) {
			return;
		}
		var item = helpTrigger.gameObject.GetComponent<tk2dUIItem>();
		if (item == null) {
			return;
		}
		if (enabled) {
			item.OnClick += UI_OnHelpTrigger;
		} else {
			item.OnClick -= UI_OnHelpTrigger;
		}
	}

	/// <summary>
	/// Opens the help dialog and hides the game until UIHelpClosed runs.
	/// </summary>
	private void UI_OnHelpTrigger()
	{
		ShowHelpDialog();
		UI_OnDisplayingHelp();
	}

	private void UntieFromUI()
	{
		UI.OnUIMenuClicked -= UI_UIMenuClicked;
		UI.OnUIQuestsClicked -= UI_OnUIQuestsClicked;
		UI.OnLevelUpDialogClosed -= UI_OnLevelUpDialogClosed;
		UI.OnUISpin -= UISpin;
		UI.OnUISpin_Down -= UISpin_Down;
		UI.OnUISpin_Up -= UISpin_Up;
		UI.OnUIAddBet -= UIAddBet;
		UI.OnUISubBet -= UISubBet;
		UI.OnUIMaxBet -= UIMaxBet;
		UI.OnUITransitionConfirm -= UITransitionConfirm;
		UI.OnGotoLobby -= UI_OnGotoLobby;
		UI.OnJumpToMachine -= UI_OnJumpToMachine;
		UI.OnShakeScreen -= UI_OnShakeScreen;
		UI.OnDisplayingHelp -= UI_OnDisplayingHelp;
		UI.OnMusicPlayed -= UI_OnMusicPlayed;
		UI.OnSoundSettingsChanged -= UI_OnSoundSettingsChanged;
        UI.OnTournamentSettingsChanged -= UI_OnTournamentSettingsChanged;
		UI.CurrentSlotMachineUI.OnDoubleOrNothing -= UI_OnDoubleOrNothing;
		if (UI.CurrentSlotMachineUI.AchievementButton != null) {
			UI.CurrentSlotMachineUI.AchievementButton.OnClick -= OnShowAchievements;
		}
		EnableHelpTrigger(false);
		AdManager.Instance.OnCreditsRedeemed -= Instance_OnCreditsRedeemed;
	}

	private void UI_OnSoundSettingsChanged()
	{
		// DontRequireReceiver lets the message go through silently when nothing on the background
		// handles it.
		Background.SendMessage("UpdateSounds", SendMessageOptions.DontRequireReceiver);
	}

	private void UI_OnTournamentSettingsChanged()
	{
		// Acts only while the UI is active. The window is opened or closed only when the machine
		// has a tournament config and the "TournamentsV2" experiment is 1.
		if (UIActive && UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null) {
			UI.TournamentWindow.gameObject.SetActive( UILogic.CanShowTournamentUI( CurrentSlotMachine.Config.Name ) );
            if (GameConfig.Instance.HasTournamentConfigForMachine(CurrentSlotMachine.Config.Name) && UserManager.Instance.GetExperiment("TournamentsV2") == 1)
            {
                if (UserManager.Instance.User.TournamentsDisabled)
                {
                    UI.TournamentWindow.CloseWindow(true);
                }
                else
                {
                    UI.TournamentWindow.OpenWindow(true);
                }
            }
		}	
	}

	private void UI_OnJumpToMachine (string machineName, string loadType, bool isHighRoller)
	{
		StatsManager.Instance.LogEvent( "Machine_DirectJump", new Dictionary<string, object>{
			{ "MachineName", machineName }
		} );
		if (OnDirectSlotJump != null) 
		{
			OnDirectSlotJump(this, EventArgs.Empty);
		}
		// Hides the UI camera before the new scene loads.
		UI.Camera.gameObject.SetActive( false );
		JumpToMachine( machineName, loadType, isHighRoller );
	}

	/// <summary>
	/// The LoadTarget GameObject carries the choice into the next scene, where Start reads it. A
	/// Resources TextAsset named machineName + "_Simple" selects the "SimpleSlot" scene; otherwise
	/// "Slot" is loaded.
	/// </summary>
	public static void JumpToMachine( string machineName, string loadType, bool isHighRoller )
	{
		LoadTarget target = new GameObject("LoadTarget").AddComponent<LoadTarget>();
		target.MachineName = machineName;
		target.LoadType = loadType;
		target.IsHighRoller = isHighRoller;

		TextAsset simpleConfigTextAsset = Resources.Load<TextAsset>(machineName+"_Simple");
		if(simpleConfigTextAsset == null) {
			Application.LoadLevel("Slot");
		} else {
			Application.LoadLevel("SimpleSlot");
		}
	}

	private void UI_OnGotoLobby (object sender, EventArgs e)
	{
    if (OnGotoLobby != null)
    {
      OnGotoLobby(sender, e);
    }
	}

	/// <summary>
	/// Clears win animations and stops autospin; the menu opens only while SecondaryUIEnabled is
	/// true.
	/// </summary>
	private void UI_UIMenuClicked()
	{
		CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
		Autospinning = false;
		// Open menu
		if (SecondaryUIEnabled)
			UI.OpenMenu( "slotmachine" );
	}

	void UI_OnUIQuestsClicked ()
	{
		CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
		Autospinning = false;
	}
	
	
	private void UI_OnLevelUpDialogClosed()
	{
		// Reassigning Bet runs its setter again, refreshing the experience symbol value and the
		// UI. AdjustBet(0) then updates the bet buttons for the table of the new level.
		Bet = Bet;
		AdjustBet(0, Bet);
		CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
		AssetBundleManager.Instance.RefreshBundleConfig();
	}

	/// <summary>
	/// Without a blocking dialog the view's animation is completed at once. With one, autospin
	/// stops and completion waits for OnDialogBlockComplete, which OnDestroy unsubscribes.
	/// </summary>
	public void WaitForBlockingDialog()
	{
		if (!UI.HasDialogBlock()) 
		{
			CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
		} 
		else 
		{
			Autospinning = false; 
			UI.OnDialogBlockComplete += UI_OnDialogBlockComplete;
		}
	}

	void UI_OnDialogBlockComplete()
	{
		if (CurrentScreen != null && CurrentScreen.GetComponent<SlotMachineView>() != null)
			CurrentScreen.GetComponent<SlotMachineView>().RaiseAnimationComplete();
	}

	/// <summary>
	/// Marks help as seen when the machine name is known. It then returns to the game, or to the
	/// achievement dialog when help was opened from its rules button.
	/// </summary>
	public void UIHelpClosed()
	{
		StatsManager.Instance.QuickEvent( "Machine_HelpClosed" );
		if (CurrentSlotMachine != null && CurrentSlotMachine.Config != null && CurrentSlotMachine.Config.Name != null) {
			UserManager.Instance.User.SetViewedHelpForMachine(CurrentSlotMachine.Config.Name); 
		}		
		if (helpReturnsToGame)
		{
			if (CurrentScreen != null && CurrentScreen.gameObject != null) {
				CurrentScreen.gameObject.SetActive(true);
			}
			ActivateUI();
			UI.Modal = ModalMode.Off;
		} 
		else 
		{
			if (this.AchievementDialog != null && this.AchievementDialog.gameObject != null) {
				this.AchievementDialog.gameObject.SetActive(true);
			}
			helpReturnsToGame = true;
		}
	}

	/// <summary>
	/// Hides the play screen behind the background and deactivates the UI. ActivateUI together with
	/// reactivating CurrentScreen undoes it.
	/// </summary>
	private void UI_OnDisplayingHelp()
	{
		CurrentScreen.gameObject.SetActive( false );
		Background.gameObject.SetActive( true );
		DeactivateUI();
	}

	/// <summary>
	/// Stops animations, hides the game and rebuilds the achievement dialog so it shows current
	/// user progress.
	/// </summary>
	void OnShowAchievements()
	{
		CurrentScreen.GetComponent<SlotMachineView>().StopAnimations(false);
        CurrentScreen.gameObject.SetActive(false);
    	Background.gameObject.SetActive(true);
    	DeactivateUI();

    	this.AchievementDialog.Build(UserManager.Instance.User, GameConfig.Instance);
    	this.AchievementDialog.gameObject.SetActive(true);
	}

	/// <summary>
	/// Tracks whether ActivateUI or DeactivateUI ran last. Update and the tournament handler read
	/// it.
	/// </summary>
	bool UIActive = false;
	public void DeactivateUI()
	{
		UI.DeactivateUI();
		UIActive = false;
		if (InMachineProgressionEnabled) {
			ProgressMeter.gameObject.SetActive(false);
		}
		if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null) {
			UI.TournamentWindow.gameObject.SetActive(false);
		}
	}

	public void ActivateUI()
	{
		UI.ActivateUI();
		if (InMachineProgressionEnabled) {
			ProgressMeter.gameObject.SetActive(true);
		}
		UIActive = true;
		// The tournament window comes back only when CanShowTournamentUI allows it for the current
		// machine.
		if (UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null && UILogic.CanShowTournamentUI( CurrentSlotMachine.Config.Name )) {
			UI.TournamentWindow.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Awake runs before Start, so the config is ready before Start reads experiments and
	/// progressive settings. It is loaded from the "Game" TextAsset only when not already loaded.
	/// </summary>
	private void Awake()
	{
		if (!GameConfig.Instance.Loaded)
		{
			TextAsset asset = Resources.Load("Game") as TextAsset;
			Stream s = new MemoryStream(asset.bytes);
			GameConfig.Instance.LoadConfig(s);
		}
	}

	#endregion

	#region Memory Management/Cleanup
	/// <summary>
	/// Tears down in this order: unsubscribes, saves the user, restores the sleep timeout, kills
	/// all HOTween tweens and components, cleans up the latest slot loader, then clears the scene
	/// references.
	/// </summary>
	private void OnDestroy()
	{
		UI.OnDialogBlockComplete -= UI_OnDialogBlockComplete;
		
		UI.CancelBigWin();
		UI.ClearLevelAnimation();
		UserManager.Instance.Save(true);
        UntieFromUI();
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        SymbolViewPool.Instance.FlushAvailable();
        HOTween.Kill();
        HOTweenComponent[] comps = FindObjectsOfType<HOTweenComponent>();
        foreach(HOTweenComponent comp in comps) {
        	Destroy(comp);
        }
		if (SlotLoader.LatestLoader != null) 
		{
			SlotLoader.LatestLoader.Cleanup();
			SlotLoader.LatestLoader = null;
			SlotLoader.LatestMachine = null;
		}
		Screens = null;
		MainSlot = null;
		FreeSpinSlot = null;
		Bonus = null;
		Progressive = null;
		DoubleOrNothing = null;
		DoubleOrNothingPrefab = null;
		ReelPrefab = null;
		ProgressMeter = null;
		EnterAudio = null;
		Background = null;
		ArtSet = null;
		UI = null;
		AchievementDialog = null;
		CurrentScreen = null;
	}

	/// <summary>
	/// Detaching each child drops childCount at once, which lets the while loop end, because
	/// Destroy itself is deferred. Children are destroyed depth-first before the root.
	/// </summary>
	private void RecurseDestroy(Transform root)
	{
		while( root.childCount > 0 ) {
			Transform child = root.GetChild( 0 );
			child.parent = null;
			RecurseDestroy( child );
		}
		Destroy( root.gameObject );
	}

	#endregion

	#region Loop
	private void Update()
	{
		// Does nothing until the UI and its slot UI exist.
		if( UI == null || UI.CurrentSlotMachineUI == null ) {
			return;
		}
		if (initRequired) {
			UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits);
			UI.CurrentSlotMachineUI.UpdateWin(0);
			Bet = UserManager.Instance.User.BetAmount;
			UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp);

			initRequired = false;
		}

		// Re-shows the tournament window each frame when it is hidden while the UI is active and
		// CanShowTournamentUI allows it.
		if( UI.TournamentWindow != null && UI.TournamentWindow.gameObject != null && CurrentSlotMachine != null && CurrentSlotMachine.Config != null && UIActive && !( UI.TournamentWindow.gameObject.activeSelf ) && UILogic.CanShowTournamentUI( CurrentSlotMachine.Config.Name ) ) {
			UI.TournamentWindow.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Shows a reminder when the bet is not the top bet for the level and is below 5% of credits.
	/// For example, with 100000 credits the limit is 5000, so a bet of 1000 triggers it. Assumes
	/// the bet table is not empty.
	/// </summary>
	public void LoadingBetReminder() {
		var betsForLevel = CurrentSlotMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum);
		if (Bet != betsForLevel[betsForLevel.Count-1].BetAmount)
		{
			if (Bet < UserManager.Instance.User.Credits*.05)
			{
				UI.CurrentSlotMachineUI.ShowBetReminder( false, Bet );
			}
		} 
	}
	#endregion

	#region Reset / Fade
	private void OnGUI()
	{
		// Draws the fade texture 5 pixels past every screen edge with alpha FadeAlpha.
		if(Fade != null && FadeAlpha > 0) {
      		GUI.color = new Color(1, 1, 1, FadeAlpha);
      		GUI.DrawTexture(new Rect(-5.0f, -5.0f, Screen.width + 10, Screen.height + 10), Fade);
    	}
	}
	#endregion

	#region Transition

	public void RaiseTransitionComplete()
	{
		if (CurrentScreen is SlotMachineView)
		{
			// Shows how many paylines the new slot view plays.
			UI.UpdateNotif("Playing " + (CurrentScreen as SlotMachineView).Config.Paylines.Count + " lines - Good Luck!");
		}
		if (TransitionComplete != null) {
			TransitionComplete(this, System.EventArgs.Empty);
		}
	}

	public void RaiseTransitionMidway()
	{
		if (TransitionMidway != null) {
			TransitionMidway(this, System.EventArgs.Empty);
		}
	}

	/// <summary>
	/// Waits for the end of the frame, snapshots the current screen, briefly shows the next screen
	/// (plus any secondary one) to snapshot it, then hides them again. The next snapshot is parked
	/// edge-on at -90° and half scale, while the current snapshot shrinks to half over 0.5 s and
	/// then hands off to ShowTransitionDialog.
	/// </summary>
	public IEnumerator StartFlipTransition(TransitionTarget target, ScreenBehavior nextScreen, TransitionType type, TransitionDialog dialog, ScreenBehavior secondaryScreen = null)
	{
		yield return new WaitForEndOfFrame();
		
		nextScreen.GetComponent<SlotMachineView>().DragModeEnabled = false;
		CurrentScreen.GetComponent<SlotMachineView>().DragModeEnabled = false;
		flipOrig = CurrentScreen.GetComponent<SlotMachineView>().TakeSnapshot(UI.FlipCamera);
		UI.FreeSpinSummaryDialog.SetActive( false );
		ToggleVisibility(CurrentScreen, false );

		if (secondaryScreen != null) {
			ToggleVisibility(secondaryScreen, true );
		}

		ToggleVisibility( nextScreen, true );
		flipNext = nextScreen.GetComponent<SlotMachineView>().TakeSnapshot(UI.FlipCamera);
		ToggleVisibility(nextScreen, false );
		ToggleVisibility(CurrentScreen, false );
		if (secondaryScreen != null) {
			ToggleVisibility(secondaryScreen, false );
		}
		flipNext.transform.rotation = Quaternion.Euler( new Vector3( 0, -90, 0 ) );
		flipNext.transform.localScale = new Vector3( 0.5f, 0.5f, 1.0f );
		flipOrig.SetActive( true );
		HOTween.To( flipOrig.transform, 0.5f, new TweenParms()
                        .Prop( "localScale", new Vector3( 0.5f, 0.5f, 1.0f ) )
                        .OnComplete(() => 
                        	{ 
                        		ShowTransitionDialog(target, nextScreen, type, dialog, secondaryScreen); 
                        	} )
                   );
		yield return null;
	}

	/// <summary>
	/// Rotates the old snapshot by a relative +90° to edge-on, swaps it for the new snapshot, and
	/// rotates that by +90° from -90° to face-on. It then scales it to full size, about 1.5 s in
	/// all. Only at the end are the real screens shown, CurrentScreen set, drag re-enabled and
	/// completion raised.
	/// </summary>
	public void EndFlipTransition(ScreenBehavior screen, ScreenBehavior secondaryScreen = null)
	{
		Sequence endSeq = new Sequence();
		endSeq.Append(HOTween.To( flipOrig.transform, 0.5f, new TweenParms()
		                                .Prop( "rotation", Quaternion.Euler( new Vector3( 0, 90, 0 ) ), true )
		                                .Ease( EaseType.Linear ) ) );
		endSeq.AppendCallback( () => 
										{
											Destroy( flipOrig );
											flipNext.SetActive( true);
										} );		
		endSeq.Append(HOTween.To( flipNext.transform, 0.5f, new TweenParms()
										.Prop( "rotation", Quaternion.Euler( new Vector3( 0, 90, 0 ) ), true )
										.Ease( EaseType.Linear ) ));
		endSeq.AppendCallback( () => {
			UI.UpdateLargeNotif(null);
		} );
		endSeq.Append(HOTween.To( flipNext.transform, 0.5f, new TweenParms()
                        .Prop( "localScale", new Vector3( 1, 1, 1 ) ) ));
		endSeq.AppendCallback( () => 
									   {
											Destroy( flipNext ); 
											if (secondaryScreen != null) {
												ToggleVisibility(secondaryScreen, true );
											}
											ToggleVisibility( screen, true );
											CurrentScreen = screen;
											CurrentScreen.GetComponent<SlotMachineView>().DragModeEnabled = true;
											RaiseTransitionComplete();
									   } );
		endSeq.Play();
	}

	/// <summary>
	/// Returns the first screen in Screens whose state machine is screenSM, or null.
	/// </summary>
	public ScreenBehavior LookupScreen(ScreenStateMachine screenSM) 
	{
		foreach (ScreenBehavior screen in Screens) 
		{
			if (screen.GetStateMachine() == screenSM) 
			{
				return screen;
			}
		}
		return null;
	}

	/// <summary>
	/// A wrapper for Transition, allows us to parse the type of transition from the dialog
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="type">Type.</param>
	/// <param name="dialog">Dialog.</param>
	public void Transition(TransitionTarget target, TransitionType type, TransitionDialog dialog, ScreenBehavior secondaryScreen = null)
	{
		// Stops any tween on the UI camera, such as a shake, before the transition begins. The
		// non-flip paths later reset the camera position to zero.
		HOTween.Kill(UI.Camera.transform);

		// First figure out the screen to transition to
		ScreenBehavior nextScreen = null;

		// Entering a screen fires its entrance effect, except Double, which has none. Any other
		// target returns to MainSlot, with the exit effect chosen from the screen being left.
		switch(target) {
			case TransitionTarget.Bonus:
				TriggerEffect(TriggerPoint.StartBonusEntrance);
				nextScreen = Bonus;
				break;
			case TransitionTarget.Progressive:
				TriggerEffect(TriggerPoint.StartProgressiveEntrance);
				nextScreen = Progressive;
				break;
			case TransitionTarget.FreeSpinSlot:
				TriggerEffect(TriggerPoint.StartFreeSpinEntrance);
				nextScreen = FreeSpinSlot;
				break;
			case TransitionTarget.Double:
				nextScreen = DoubleOrNothing;
				break;
			default:
				if( CurrentScreen == FreeSpinSlot ) {
					TriggerEffect(TriggerPoint.StartFreeSpinExit);
				} else if( CurrentScreen == Bonus ) {
					TriggerEffect(TriggerPoint.StartBonusExit);
				} else if( CurrentScreen == Progressive ) {
					TriggerEffect(TriggerPoint.StartProgressiveExit);
				}
				nextScreen = MainSlot;
				break;
		}

		// A flip first runs the snapshot coroutine, which shows the dialog when its tween ends.
		// Other types go straight to the dialog step.
		if (type == TransitionType.Flip) {
			StartCoroutine(StartFlipTransition(target, nextScreen, type, dialog, secondaryScreen));
		} else {
			ShowTransitionDialog(target, nextScreen, type, dialog, secondaryScreen);
		}		
	}
	
	/// <summary>
	/// With no dialog the transition completes at once. Otherwise the screen change is stored in
	/// TransitionApproveAction and waits for UITransitionConfirm.
	/// </summary>
	public void ShowTransitionDialog(TransitionTarget target, ScreenBehavior screen, TransitionType type, TransitionDialog dialog, ScreenBehavior secondaryScreen = null)
	{
		// If we have a dialog show it
		if (dialog != null) 
		{
			// The touch-to-begin path shows the UI's own transition dialog and waits for the
			// confirm button.
			if (dialog is TouchToBeginTransitionDialog) 
			{
				switch(target) 
				{
					case TransitionTarget.Bonus:
						Background.SendMessage("ShowBonusTransition", dialog, SendMessageOptions.DontRequireReceiver);
						break;
					case TransitionTarget.Progressive:
						Background.SendMessage("ShowProgressiveTransition", dialog, SendMessageOptions.DontRequireReceiver);
						break;
					case TransitionTarget.FreeSpinSlot:
						Background.SendMessage("ShowFreeSpinTransition", dialog, SendMessageOptions.DontRequireReceiver);
						break;
				}
				UI.Modal = ModalMode.Dialog;			
				TransitionApproveAction = () => CompleteTransition(screen, type, secondaryScreen);
				UI.TransitionDialog.SetActive(true);
			} 
			else if (dialog is PickRewardTransitionDialog)
			{
				switch(target) 
				{
					case TransitionTarget.Bonus:
						Background.SendMessage("ShowBonusTransition", dialog, SendMessageOptions.DontRequireReceiver);
						break;
					case TransitionTarget.Progressive:
						Background.SendMessage("ShowProgressiveTransition", dialog, SendMessageOptions.DontRequireReceiver);
						break;
					case TransitionTarget.FreeSpinSlot:
						Background.SendMessage("ShowFreeSpinTransition", dialog, SendMessageOptions.DontRequireReceiver);
						break;
				}
				UI.Modal = ModalMode.Dialog;			
				TransitionApproveAction = () => CompleteTransition(screen, type, secondaryScreen);
				dialog.OnComplete += 	() => 
										{  
											UITransitionConfirm();
										};
			}
		} 
		else 
		{
			CompleteTransition(screen, type, secondaryScreen);
		}
	}

	/// <summary>
	/// Fade parameters are in, hold, out and completion wait, in seconds: FlashWhite 0.1/1/3/0,
	/// FlashWhiteFast 0.1/0.1/0.1/2, FlashWhiteSuperFast 0.1 for all four, FadeBlack 1/1/1/0. Any
	/// other type swaps the screens at once.
	/// </summary>
	public void CompleteTransition(ScreenBehavior screen, TransitionType type, ScreenBehavior secondaryScreen = null)
	{
		// do the transition behavior
		if(type == TransitionType.Flip) {
			// Take a screenshot
			EndFlipTransition(screen, secondaryScreen);
		} else if (type == TransitionType.FlashWhite) {
			UI.UpdateLargeNotif(null);
			StartCoroutine(SolidColorTransition(screen, new Color(1, 1, 1, 1), .1f, 1f, 3, 0, false, secondaryScreen));
		} else if (type == TransitionType.FlashWhiteFast) {
			UI.UpdateLargeNotif(null);
			StartCoroutine(SolidColorTransition(screen, new Color(1, 1, 1, 1), .1f, .1f, .1f, 2, false, secondaryScreen));	
		} else if (type == TransitionType.FlashWhiteSuperFast) {
			UI.UpdateLargeNotif(null);
			StartCoroutine(SolidColorTransition(screen, new Color(1, 1, 1, 1), .1f, .1f, .1f, .1f, false, secondaryScreen));	
		} else if (type == TransitionType.FadeBlack) {
			UI.UpdateLargeNotif(null);
			StartCoroutine(SolidColorTransition(screen, new Color(0, 0, 0, 1), 1f, 1, 1, 0, false, secondaryScreen));	
		} else {
			UI.UpdateLargeNotif(null);
			Background.SendMessage("HideTransition", SendMessageOptions.DontRequireReceiver);
			UI.Modal = ModalMode.Off;
			RaiseTransitionMidway();
			// Every screen is hidden first, then the secondary and the target are shown, so a
			// target that is also in Screens ends up visible.
			for (int i = 0; i < Screens.Length; i++) {
				ToggleVisibility( Screens[i], false );
			}
			if (secondaryScreen != null) {
				ToggleVisibility(secondaryScreen, true );
			}
			ToggleVisibility( screen, true );
			CurrentScreen = screen;
			UI.Camera.transform.position = Vector3.zero;
			RaiseTransitionComplete();
		}
	}

	/// <summary>
	/// FadeAlpha grows by deltaTime / inTime per fixed-update step; a 0.02 s step with inTime 0.1
	/// adds 0.2. With inTime 0 the first step is infinite or NaN, so the loop ends after one pass
	/// and the alpha is then set to exactly 1.
	/// </summary>
	public IEnumerator SolidColorTransition(ScreenBehavior screen, Color color, float inTime, float waitTime, float outTime, float completionWaitTime, bool hideUI = false, ScreenBehavior secondaryScreen = null)
	{
		FadeAlpha = 0.0f;
		Fade = new Texture2D(1,1);
		Fade.SetPixel(0,0,color);
		Fade.Apply();
		while(FadeAlpha < 1f) {
			FadeAlpha += Time.deltaTime / (inTime);
			yield return new WaitForFixedUpdate();
		}
		FadeAlpha = 1;
		// The screen swap happens while the fade fully covers the screen, so it is never seen.
		Background.SendMessage("HideTransition", SendMessageOptions.DontRequireReceiver);
		UI.Modal = ModalMode.Off;
		RaiseTransitionMidway();

		for (int i = 0; i < Screens.Length; i++) {
			ToggleVisibility( Screens[i], false );
		}
		if (secondaryScreen != null) {
			ToggleVisibility(secondaryScreen, true );
		}
		ToggleVisibility( screen, true );
		CurrentScreen = screen;
		UI.Camera.transform.position = Vector3.zero;

		yield return new WaitForSeconds(waitTime);

		// Fades out the same way. Clearing Fade afterwards stops OnGUI drawing it, and completion
		// is raised after the extra wait.
		while(FadeAlpha > 0) {
			FadeAlpha -= Time.deltaTime / (outTime);
			yield return new WaitForFixedUpdate();
		}
		FadeAlpha = 0;
		Fade = null;
		yield return new WaitForSeconds(completionWaitTime);
		RaiseTransitionComplete();
	}
	#endregion

	#region Spin Control
	/// <summary>
	/// Blocks spins for delta seconds from now. At Time.time 10 with a delta of 2, spins are
	/// accepted after 12.
	/// </summary>
	public void LockSpinButton(float delta)
	{
		ValidSpinTime = Time.time + delta;
	}

	public float GetValidSpinTime()
	{
		return ValidSpinTime;
	}

	/// <summary>
	/// A press starts HoldSpin and stops any autospin. A quick release spins once through
	/// UISpin_Up, while holding for a second turns autospin on and spins. The release after a hold
	/// then sees autospin on and does not spin again.
	/// </summary>
	public void UISpin_Down()
	{
		spinDown = true;
		lastSpinClick = Time.time;
		StartCoroutine(HoldSpin());
		// disable autospin unless they hold the button
		Autospinning = false;
	}

	public void UISpin_Up()
	{
		// kill autospin
		spinDown = false;
		
		// spin 'normal'
		if (!Autospinning) {
			UISpin();
		}
	}

	public IEnumerator HoldSpin()
	{
		yield return new WaitForSeconds(1.0f);
		
		// check if theyre still down
		if (spinDown && Time.time - lastSpinClick >= .9) {
			Autospinning = true;
			UISpin();
		}
		yield return null;
	}

	public void UISpin()
	{
		// The comparison is strict, so a spin at exactly ValidSpinTime is still ignored.
		if (ValidSpinTime < Time.time) {
			UI.CurrentSlotMachineUI.ClearForSpin();
			
            if (CurrentScreen != null && CurrentScreen.GetComponent<SlotMachineView>() != null)
            {
                CurrentScreen.GetComponent<SlotMachineView>().Spin();
            }
			
			// theres a chance you could hit spin during an active progressive
			UI.CurrentSlotMachineUI.HideGreenProgressiveToaster();
			UI.CurrentSlotMachineUI.HideRedProgressiveToaster();
        }
	}

	/// <summary>
	/// Stops autospin, hides the transition dialog and runs the pending screen change, if any.
	/// </summary>
	public void UITransitionConfirm()
	{
		Autospinning = false;
		
		// They pressed the transition confirm button, fade the dialog out
		if (UI != null && UI.TransitionDialog != null) {
			UI.TransitionDialog.SetActive(false);
		}
		if (TransitionApproveAction != null) {
			TransitionApproveAction();	
		}
	}

	public double AdjustBet(int direction, double current = 0, bool maxBet = false)
	{
		// A current of zero or less falls back to the user's stored bet.
		if (current <= 0)
		{
			current = UserManager.Instance.User.BetAmount;
		}
		List<Bet> bets = CurrentSlotMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum);
		int index = 0;
		// The scan treats bets as sorted ascending and finds the last bet not above current. It
		// gives -1 when the first bet is already higher. For bets 100, 200 and 500 with a current
		// of 250, the index is 1; direction +1 gives 500 and -1 gives 100.
		for (int i = 0; i < bets.Count; i++)
		{
			if (bets[i].BetAmount > current) {
				index = i - 1;
				break;
			}
			index = i;
		}

		// With maxBet, direction +1 jumps to the top bet and -1 to the lowest.
		if (maxBet && direction == 1) {
			index = bets.Count - 1;
		} else if (maxBet && direction == -1) {
			index = 0;
		} else {
			index += direction;
		}
		if (index < 0) {
			// A current below the whole table with direction 0 goes to the lowest bet when
			// DefaultMinBet is set. Otherwise level 1 players get the top bet and others the
			// lowest.
			if (direction == 0) {
				if (GameConfig.Instance.DefaultMinBet()) {
					index = 0;
				} else {
					if (UserManager.Instance.User.Level.LevelNum <= 1) {
						index = bets.Count - 1;
					} else {
						index = 0;
					}
				}
			} else {
				index = 0;
			}
		} else if (index >= bets.Count) {
			index = bets.Count - 1;
		}
		// The up and down buttons are disabled at the top and bottom of the table. The result is
		// returned but not stored; callers assign it to Bet. Assumes at least one bet.
		bool enableBigDollarUp = (index != (bets.Count - 1));
		bool enableBigDollarDown =  (index != 0);
		UI.CurrentSlotMachineUI.UpdateBetButton(enableBigDollarUp, enableBigDollarDown);

		return bets[index].BetAmount;
	}

	/// <summary>
	/// Players below level 5 get the lowest bet. Others get the bet closest to 6% of credits, and
	/// ties keep the earlier bet. With 10000 credits the target is 600, so bets 100, 500 and 1000
	/// give 500.
	/// </summary>
	private double GetDefaultBet()
	{
		var level = UserManager.Instance.User.Level.LevelNum;
		int index = 0;
		var bets = CurrentSlotMachine.GetBetsForLevel(level);
		// lowlevel player, just default to lowest bet on table
		if( level < 5 ) {
			return bets[ index ].BetAmount;
		}
		index = 0;
		var currCred = UserManager.Instance.User.Credits;
		var optimalPlay = currCred*.06;
		var diff = Math.Abs(optimalPlay - bets[0].BetAmount);
		
		for (var i = 0; i < bets.Count; i++)
		{
			var newdiff = Math.Abs(optimalPlay-bets[i].BetAmount);
			if (newdiff < diff) {
				index = i;
				diff = newdiff;
			}
		}
    	return bets[index].BetAmount;
	}

	/// <summary>
	/// Acts only while UI adjustments are allowed. The toaster appears only when the qualifying
	/// status flips, and maxedOut is true when the bet could not rise. The tournament is restarted
	/// for the new bet.
	/// </summary>
	public void UIAddBet()
	{
		if (UI.UIAdjustmentsAllowed) 
		{
			CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
			Autospinning = false;
			if (SecondaryUIEnabled)
			{
				double oldBet = Bet;
				bool wasQualifying = IsQualifyingBet;
				Bet = UserManager.Instance.SetBet(AdjustBet(1));
				if (UI.TournamentWindow != null) {
					UI.TournamentWindow.StartTournament(CurrentSlotMachine.Config.Name);
				}
								
				bool showToaster = !(wasQualifying == IsQualifyingBet);
				ModifyProgressiveUI(showToaster);

				bool maxedOut = (Bet == oldBet);
				UI.CurrentSlotMachineUI.ShowBetReminder(maxedOut, Bet);
				
				PlayBetButtonSound();
			}
		}
	}

	/// <summary>
	/// Same flow as UIAddBet, but the reminder is never told the bet is maxed out.
	/// </summary>
	public void UISubBet()
	{
		if (UI.UIAdjustmentsAllowed) {
			CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
			Autospinning = false;
			if (SecondaryUIEnabled)
			{
				bool wasQualifying = IsQualifyingBet;
				Bet = UserManager.Instance.SetBet(AdjustBet(-1));
				if (UI.TournamentWindow != null) {
					UI.TournamentWindow.StartTournament(CurrentSlotMachine.Config.Name);
				}

				bool showToaster = !(wasQualifying == IsQualifyingBet);
				ModifyProgressiveUI(showToaster);

				UI.CurrentSlotMachineUI.ShowBetReminder(false, Bet);
				
				PlayBetButtonSound();
			}
		}
	}

	/// <summary>
	/// Picks the sound by the bet's position in the level's table, clamped to the last sound. With
	/// 3 sounds, bet index 5 plays sound 2. A bet missing from the table plays nothing.
	/// </summary>
	private void PlayBetButtonSound()
	{
		int soundCount = UI.CurrentSlotMachineUI.BetButtonSounds.Length;

		if (soundCount > 0) {			
			// determine sound index
			var betsForLevel = CurrentSlotMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum);
			int index = betsForLevel.FindIndex(b => b.BetAmount == Bet);
			
			if (index >= 0) 
			{
				int soundIndex = (index >= soundCount) ? soundCount - 1 : index;

				// play it
				SlotsAudioManager.Instance.Play(UI.CurrentSlotMachineUI.BetButtonSounds[soundIndex]);
			}
		}
	}

	/// <summary>
	/// AdjustBet(1, 0, true) selects the top bet for the level. Unlike the step buttons, this plays
	/// no bet sound.
	/// </summary>
	public void UIMaxBet()
	{
		if (UI.UIAdjustmentsAllowed) {
			CurrentScreen.GetComponent<SlotMachineView>().RaiseClearAnimations();
			
			Autospinning = false;
			if (SecondaryUIEnabled)
			{
				double oldBet = Bet;
				bool wasQualifying = IsQualifyingBet;
				Bet = UserManager.Instance.SetBet(AdjustBet(1, 0, true));
				if (UI.TournamentWindow != null) {
					UI.TournamentWindow.StartTournament(CurrentSlotMachine.Config.Name);
				}
				
				bool showToaster = !(wasQualifying == IsQualifyingBet);
				ModifyProgressiveUI(showToaster);

				bool maxedOut = (Bet == oldBet);
				UI.CurrentSlotMachineUI.ShowBetReminder(maxedOut, Bet);
			}
		}
	}
	#endregion

	public void LoadLobby()
	{
		UI.Modal = ModalMode.Off;
		Application.LoadLevel("LobbyLoader");
	}

	public void ToggleVisibility(ScreenBehavior sb, bool value)
	{
		// A null screen is ignored.
		if (sb == null) {
			return;
		}
		// The checks run in order and at most one Reset happens: pick-random bonus views reset
		// when hidden, double-or-nothing views when shown, and other IBonusView screens on every
		// toggle.
		if (value == false && sb is PickRandomBonusView) 
		{
			(sb as PickRandomBonusView).Reset();
		} 
		else if (value == true && sb is DoubleOrNothingView) 
		{
			(sb as DoubleOrNothingView).Reset();
		} 
		else if (sb is IBonusView)
		{
			(sb as IBonusView).Reset();
		}
		sb.gameObject.SetActive( value );
		// Showing a screen tells the background its ScreenType. Double-or-nothing views send the
		// fixed "DoubleOrNothing" message instead.
		if (value) {
			if (sb is DoubleOrNothingView) {
				Background.SendMessage( "DoubleOrNothing", SendMessageOptions.DontRequireReceiver );
			} else {
				Background.SendMessage( sb.ScreenType, SendMessageOptions.DontRequireReceiver );
			}
		}
	}
	#region Misc
	// Autospin property
	public bool Autospinning 
	{
		// Returns false when there is no current screen, slot view or SlotsStateMachine.
		get 
		{
			if (CurrentScreen != null) 
			{
				SlotMachineView smv = CurrentScreen.GetComponent<SlotMachineView>();
				if (smv != null) 
				{
					SlotsStateMachine asm = smv.GetStateMachine() as SlotsStateMachine;
					if (asm != null) 
					{
						return asm.Autospinning;
					}
				}
			}
			return false;
		} 
		// Updates the spin button art unless the state machine is an AutoSpinSlotsStateMachine,
		// then sets the flag on the machine. Requires a current SlotMachineView whose state
		// machine is a SlotsStateMachine.
		set 
		{
			if (!(CurrentScreen.GetComponent<SlotMachineView>().GetStateMachine() is AutoSpinSlotsStateMachine)) {
                if (value)
                {
                    UI.CurrentSlotMachineUI.SetSpinButtonState("autospin", string.Empty);
                }
                else
                {
                    UI.CurrentSlotMachineUI.SetSpinButtonState("default", string.Empty);
                }
            }
			(CurrentScreen.GetComponent<SlotMachineView>().GetStateMachine() as SlotsStateMachine).Autospinning = value;
		}
	}
	
	
	public void ShowAllPaylines()
	{
		if (CurrentScreen is SlotMachineView) {
			(CurrentScreen as SlotMachineView).ShowAllPaylines();
		}
	}
	
	double bet = 0;
	/// <summary>
	/// The setter does not persist the bet; callers store it through UserManager.SetBet. It also
	/// sets the "Exp" symbol's value to the scaled payout count times the machine's experience
	/// multiplier, and mirrors the bet to the slot UI.
	/// </summary>
	public double Bet
	{
		get {
			return bet;
		}
		set {
			bet = value;
			if (CurrentScreen is SlotMachineView)
			{
				Payout scatter = (CurrentScreen as SlotMachineView).Config.Payouts.Find(p => p.Symbol.Name == "Exp");
				if (scatter != null) 
				{
					SymbolViewPool.Instance.ChangeExpValue(scatter.GetScaledPayout(value, UserManager.Instance.User).Count * UserManager.Instance.GetExpMultiplier(CurrentSlotMachine.Config.Name));
				}
			}
			UI.CurrentSlotMachineUI.Bet = bet;
		}
	}

	#endregion

	public float SpinSpeedModifier
	{
		get
		{
			// Returns 0.3 only when the "QuickAutospin" experiment is 1, autospin is on and the
			// user enabled quick autospin. Otherwise it returns 1.0.
			if (UserManager.Instance.GetExperiment("QuickAutospin") == 1 && Autospinning && UserManager.Instance.User.QuickAutoSpin) {
			    return 0.3f;
			} else {
				return 1.0f;
			}
		}
	}

	public void DisplayFreeSpinDialog(double amount)
	{
		UI.DisplayFreeSpinDialog(amount);
		// Ducks the background audio for 5 s plus the value returned by playing the reward summary
		// clip.
		DuckBGAudio(5f+SlotsAudioManager.Instance.Play(Resources.Load("Audio/RewardSummaryDialog") as AudioClip));
	}

	public void DuckBGAudio(float time) 
	{
		Background.SendMessage("DuckBGAudio", time, SendMessageOptions.DontRequireReceiver );
	}

	public void FadeBGAudioToZero(float time) {
		Background.SendMessage("FadeBGAudioToZero", time, SendMessageOptions.DontRequireReceiver);
	}

	public void FadeBGAudioToOne(float time) {
		Background.SendMessage("FadeBGAudioToOne", time, SendMessageOptions.DontRequireReceiver);
	}

	void UI_OnShakeScreen ()
	{
		CurrentScreen.Shake(0f);
	}

	void UI_OnMusicPlayed (float clipLength)
	{
		DuckBGAudio(clipLength);
	}

	public bool TryRateAppFlow(double winMultiplier)
	{
		return UI.TryRateAppFlow(winMultiplier);
	}

	private void UI_OnDoubleOrNothing()
	{
		if (OnDoubleOrNothing != null) 
		{
			OnDoubleOrNothing();	
		}
	}

	public void ToggleDoubleOrNothing(bool visible) 
	{
		// A "DON" experiment value of 4 forces the double-or-nothing button hidden.
		if (UserManager.Instance.GetExperiment("DON") == 4) {
			visible = false;
		}
		UI.CurrentSlotMachineUI.ToggleDoubleOrNothing(visible);
	}

	public void ToggleWatchToEarn(bool visible) 
	{
		// Forced hidden when the player is not eligible. An impression is logged only when the
		// button is actually shown.
		if (!AdManager.Instance.IncentAdManager.EligableForWatchToEarn()) {
			visible = false;
		}
		UI.CurrentSlotMachineUI.ToggleWatchToEarn(visible);
		if (visible) {
			AdManager.Instance.LogEvent("watchToEarnButtonImpression", "megabet");
		}
	}

	public void ShowWatchToEarnDialog() 
	{
		WatchToEarnDialog wted = UI.DialogManager.CreateDialog<WatchToEarnDialog>("WatchToEarnDialog");
		wted.Init("afterBonus", false);
		UI.DialogManager.Queue(wted, false);
	}

	public void ShowHelpDialog() 
	{
		// Machines with a custom info dialog get it; others get the generic help dialog built from
		// the config and art set. Both call UIHelpClosed when play is pressed.
		if( CurrentPrimarySlotConfig.HasCustomInfoDialog ) {
			UI = (UILogic)FindObjectOfType(typeof(UILogic));
			IndividualMachineInfoDialog help = UI.DialogManager.CreateDialog<IndividualMachineInfoDialog>("IndividualMachineInfoDialog");
			help.Init( CurrentPrimarySlotConfig );
			help.OnPlayClicked += UIHelpClosed;
			UI.DialogManager.Queue(help, false);
		} else {
			UI = (UILogic)FindObjectOfType(typeof(UILogic));
			HelpDialog help = UI.DialogManager.CreateDialog<HelpDialog>("LoadingPanel");
			help.BuildDialog(CurrentPrimarySlotConfig, ArtSet);
			help.OnPlayClicked += UIHelpClosed;
			UI.DialogManager.Queue(help, false);
		}
	}

	/// <summary>
	/// Only the main and free-spin slot screens are moved.
	/// </summary>
	public void ShiftSlotMachine( string position, bool animate = true ) {
		if( MainSlot != null ) {
			MainSlot.GetComponent<SlotMachineView>().SetPosition( position, animate );
		}
		if( FreeSpinSlot != null ) {
			FreeSpinSlot.GetComponent<SlotMachineView>().SetPosition( position, animate );
		}
	}

	/// <summary>
	/// Passes the trigger point to the background, which may have no handler for it.
	/// </summary>
	public void TriggerEffect(TriggerPoint trigger) {
		Background.SendMessage("TriggerEffects", trigger, SendMessageOptions.DontRequireReceiver);
	}
}
