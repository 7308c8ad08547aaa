/*
 * Acts as the hub of the slot-machine scene's interface. Start subscribes to the big-win,
 * rate-app, challenge and user events and builds the toaster and dialog managers. Button handlers
 * re-raise their clicks as events for other listeners. The Show… methods each create a dialog
 * through DialogManager, initialise it, queue it and hook callbacks that refresh the credit
 * display on CurrentSlotMachineUI. Completed quests are buffered and shown one at a time, only
 * while no dialog is open. Start must run before any handler fires, and InitMachineUI must run
 * before the many methods that use CurrentSlotMachineUI without a null check.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Engine;
using Assets.SlotMachineLogic;

/// <summary>
/// Start dereferences FlipCamera, BigWin and RateAppFlow without checks, and the Modal setter
/// dereferences ModalBG, so these serialized references must be set on the component.
/// </summary>
public class UILogic : MonoBehaviour {

	/// <summary>
	/// ActivateUI and DeactivateUI switch these objects on or off together.
	/// </summary>
	public GameObject[] SlotUI;
	/// <summary>
	/// The Modal setter shows or hides this background and moves it along z.
	/// </summary>
	public GameObject ModalBG;

	public tk2dTextMesh NotifDisplay;
	public tk2dTextMesh LargeNotifDisplay;
	/// <summary>
	/// ShowBoardWin and ShowBoardText clone this template, and its parent's position is the anchor
	/// for their position offsets.
	/// </summary>
	public tk2dTextMesh BoardWinDisplay;
	/// <summary>
	/// ShowBoardWin uses BigWinFont when bigwinmode is true and NormalWinFont otherwise.
	/// </summary>
	public tk2dFontData BigWinFont;
	public tk2dFontData NormalWinFont;
	public GameObject TransitionDialog;
	public GenericTextDialog GenericTextDialog;
	/// <summary>
	/// DisplayFreeSpinDialog slides this object in and deactivates it again.
	/// </summary>
	public GameObject FreeSpinSummaryDialog;
	public BigWin BigWin;
	public GameObject BetReminderDialog;
	public tk2dTextMesh BetReminderAmount;

	public RateAppFlow RateAppFlow;
	public QuestDialog QuestDialog;
	public AchievementDialog AchievementsDialog;
	public TournamentWindow TournamentWindow;
	public FlyupText FlyupTextPrefab;

	public Camera FlipCamera;
	public Camera Camera;
	/// <summary>
	/// Swapped onto the board-win clone's material: FlashingShader in big-win mode, NormalShader
	/// otherwise.
	/// </summary>
	public Shader FlashingShader;
	public Shader NormalShader;

	//TOASTERS
	public ToasterView ToasterPrefab;
	public ToasterView SlicedToasterPrefab;
	public VIPToasterView VIPToasterPrefab;
	public ChallengeToasterView ChallengeToasterPrefab;

	/// <summary>
	/// Stays null when ToasterPrefab is unassigned, and every toaster method then returns without
	/// queuing.
	/// </summary>
	public ToasterManager Toaster { get; private set; }

	#region DIALOGS
	/// <summary>
	/// Start overwrites this field with a new DialogManager, so any value it held before Start is
	/// replaced.
	/// </summary>
	public DialogManager DialogManager;
	public GameObject DialogLayer;

	#endregion
	/// <summary>
	/// A separate object from ModalBG, switched by ShowModalBG and HideModalBG rather than by the
	/// Modal property.
	/// </summary>
	public GameObject ModalPrefab;

	/// <summary>
	/// InitMachineUI creates this and DestroyMachineUI sets it back to null.
	/// </summary>
	public BaseMachineSpecificUI CurrentSlotMachineUI;
	public GameObject SlotMachineUIParent;
	
	public GameObject PurchaseSweetenerLayer;
	public GameObject PurchaseSweetenerScreen;
	/// <summary>
	/// Holds the single sweetener screen. OnPurchaseSweetener overwrites it on each call, and
	/// OnPurchaseSweetenerComplete destroys whichever instance it holds.
	/// </summary>
	private DoubleWheelPurchaseSweetener PurchaseSweetenerScreenInstance;

	/// <summary>
	/// Each event is raised only after a null check, so raising it with no subscribers does
	/// nothing.
	/// </summary>
	public event System.Action OnShakeScreen;
	public event System.Action OnDisplayingHelp;
	public event System.Action<float> OnMusicPlayed;
	public event System.Action OnDialogBlockComplete;
	public event System.Action OnQuestCompleteDialogOpen;
	public event System.Action<string> OnRewardRedeemed;
	public event System.Action OnUIMenuClicked;
	public event System.Action OnUIQuestsClicked;
	public event System.Action OnUISpin_Down;
	public event System.Action OnUISpin_Up;
	public event System.Action OnUISpin;
	public event System.Action OnUIAddBet;
	public event System.Action OnUISubBet;
	public event System.Action OnUIMaxBet;
	public event System.Action OnUITransitionConfirm;
	public event System.EventHandler OnGotoLobby;
	public event System.Action OnSoundSettingsChanged;
	public event System.Action OnTournamentSettingsChanged;
	public event System.Action OnLevelUpDialogClosed;
	public event System.Action<string, string, bool> OnJumpToMachine;

	/// <summary>
	/// Only the clone from the most recent ShowBoardWin is tracked here. Earlier clones are no
	/// longer reachable by DestroyBoardWin.
	/// </summary>
	private UnityEngine.Object BoardWinDisplayObject;
	private Sequence BoardWinDisplaySequence;

	/// <summary>
	/// Achievements waiting for a completion dialog, kept first in, first out.
	/// Instance_QuestComplete skips an achievement the list already contains.
	/// </summary>
	public List<Achievement> QuestCompletionDialogQueue;

	private Sequence BigWinTween;

	void Start() {
		
		FlipCamera.transparencySortMode = TransparencySortMode.Orthographic;
		FlipCamera.gameObject.SetActive(false);

		BigWin.OnShakeScreen += BigWinShake;
		BigWin.OnMusicPlayed += BigWin_OnMusicPlayed;

		RateAppFlow.OnClose += RateAppFlow_OnClose;
		RateAppFlow.OnCreditUpdate += RateAppFlow_OnCreditUpdate;
		
		QuestCompletionDialogQueue = new List<Achievement>();

		// Blocked hides ModalBG the same way Off does.
		Modal = ModalMode.Blocked;
		// Without ToasterPrefab no ToasterManager is created, and Update and the toaster methods
		// skip their work.
		if (ToasterPrefab != null)  Toaster = new ToasterManager(ToasterPrefab);
		DialogManager = new DialogManager(this);
		// These three singleton subscriptions are removed again in OnDestroy.
		ChallengeManager.Instance.OnChallengeInterval += ShowChallengeToaster;
		UserManager.Instance.QuestComplete += Instance_QuestComplete;
		UserManager.Instance.OnRewardLink += Instance_OnRewardLink;
	}



	/// <summary>
	/// Builds the prefab name by precedence: the passed config's MachineUIType, then the managed
	/// game config's, else the Default name. For example, config type "Classic" gives
	/// "ClassicMachineSpecificUI". When experiment "BetMultiplierUI" is 1 that becomes
	/// "BetSelectorMachineSpecificUI". The method does nothing while a UI already exists, so call
	/// DestroyMachineUI first to switch machines.
	/// </summary>
	public void InitMachineUI(SlotConfig config = null) {
		if (CurrentSlotMachineUI == null) {
			string machineUIName = "DefaultMachineSpecificUI";
			if(config != null && config.MachineUIType != null) {
				machineUIName = config.MachineUIType + "MachineSpecificUI";
			} else if(GameConfig.Instance.ManagedGameConfig.MachineUIType != null) {
				machineUIName = GameConfig.Instance.ManagedGameConfig.MachineUIType + "MachineSpecificUI";
			}
			if(machineUIName == "ClassicMachineSpecificUI") {
				int experiment = UserManager.Instance.GetExperiment("BetMultiplierUI");
				if(experiment == 1) {
					machineUIName = "BetSelectorMachineSpecificUI";
				}
			}
			// Loads "MachineUI/" plus the name from Resources. The prefab needs a
			// BaseMachineSpecificUI component, because its GetComponent result is used directly.
			GameObject machineUIPrefab = Resources.Load("MachineUI/" + machineUIName) as GameObject;
			machineUIPrefab = Instantiate(machineUIPrefab, Vector3.zero, Quaternion.identity) as GameObject;
			BaseMachineSpecificUI machineUI = machineUIPrefab.GetComponent<BaseMachineSpecificUI>();
			CurrentSlotMachineUI = machineUI;
			
			Radical.SetParent(CurrentSlotMachineUI.gameObject, SlotMachineUIParent);
		}
	}

	/// <summary>
	/// Setting the field to null lets the next InitMachineUI build a fresh UI.
	/// </summary>
	public void DestroyMachineUI() {
		if (CurrentSlotMachineUI != null) {
			Destroy(CurrentSlotMachineUI.gameObject);
			CurrentSlotMachineUI = null;
		}
	}

	/// <summary>
	/// Redraws the credit display from the user's current credits, then plays the credit roll-up
	/// clip. CurrentSlotMachineUI must exist.
	/// </summary>
	public void RedeemedCreditsDialog_OnClose() {
		CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);	
		// Play credits sound	
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0, -1);
	}

	/// <summary>
	/// Refreshes credits and experience, then raises OnRewardRedeemed with a null message, unlike
	/// RedeemReward, which passes the mod's message.
	/// </summary>
	void QuestCompleteDialog_OnReward() {
		if (CurrentSlotMachineUI != null) {
			CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
			CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, false, 1f);
		}
		if (OnRewardRedeemed != null) OnRewardRedeemed(null);
	}

	/// <summary>
	/// Closing one quest dialog tries to open the next one. When PumpQuestCompletionDialogQueue
	/// returns false (the list is empty or another dialog is still open), the modal is switched off
	/// and the dialog block is reported complete.
	/// </summary>
	void QuestCompleteDialog_OnClose() {
		Debug.Log("Quest complete close");
		
		if(!PumpQuestCompletionDialogQueue()) {
			Modal = ModalMode.Off;
			if(OnDialogBlockComplete != null) OnDialogBlockComplete();
		}
	}

	/// <summary>
	/// True while any quest dialog is pending or DialogManager reports any open dialog.
	/// </summary>
	public bool HasDialogBlock() {
		if(QuestCompletionDialogQueue.Count > 0 || DialogManager.GetCurrentDialogs().Count > 0) {
			return true;
		}
		return false;
	}

	public void CompleteDialogBlock()
	{
		if (OnDialogBlockComplete != null) OnDialogBlockComplete();
	}

	/// <summary>
	/// Adds the achievement and tries to show it at once. If a dialog is already open, the
	/// achievement waits in the list until a later pump finds none open, such as the one in
	/// QuestCompleteDialog_OnClose.
	/// </summary>
	void Instance_QuestComplete(Achievement achievement) {

		Debug.Log ("QUEsT COMPLETE");
		if(!QuestCompletionDialogQueue.Contains(achievement)) {
			QuestCompletionDialogQueue.Add(achievement);
		}
		PumpQuestCompletionDialogQueue();

	}

	/// <summary>
	/// Opens only the head of the list, and only when no dialog is open, then removes it. Example:
	/// the list is [A, B] and no dialog is open, so A is shown, the list becomes [B] and the method
	/// returns true. Closing A pumps B. Closing B finds the list empty and returns false.
	/// </summary>
	public bool PumpQuestCompletionDialogQueue() {
		if (DialogManager.GetCurrentDialogs().Count == 0 && QuestCompletionDialogQueue.Count > 0) {
			Debug.Log("Quest complete open");
			QuestCompleteDialog questCompleteDialog = DialogManager.CreateDialog<QuestCompleteDialog>("QuestCompleteDialog");
			questCompleteDialog.Init(QuestCompletionDialogQueue[0]);
			questCompleteDialog.OnClose += QuestCompleteDialog_OnClose;
			questCompleteDialog.OnReward += QuestCompleteDialog_OnReward;
			DialogManager.Queue(questCompleteDialog);
			QuestCompletionDialogQueue.RemoveAt (0);
			
			if (OnQuestCompleteDialogOpen != null) {
				OnQuestCompleteDialogOpen();
			}
			return true;
		}
		return false;
	}

	public void AdjustForAspectRatio(bool tablet) {
	}

	/// <summary>
	/// Rechecking achievements after the quest list closes may raise QuestComplete, which feeds
	/// Instance_QuestComplete.
	/// </summary>
	void QuestDialog_OnClose() {
		UserManager.Instance.CheckForCompletedAchievements();
	}

	void Instance_OnRewardLink(string rewardId) {
		StartCoroutine(RedeemReward(rewardId));
	}

	/// <summary>
	/// Coroutine that downloads a reward mod. Id "abc" fetches REMOTE_GAME_BASE +
	/// "/Rewards/abc.bytes". Only when the download has no error and TryExecuteMod succeeds does it
	/// log the version, refresh credits and raise OnRewardRedeemed with the mod's message. Any
	/// failure ends the coroutine without notice.
	/// </summary>
	public IEnumerator RedeemReward(string rewardID) {
		WWW usermodwww = new WWW(PlatformConstants.REMOTE_GAME_BASE + "/Rewards/" + rewardID + ".bytes");
		// Suspends until the WWW request finishes, so its error and bytes are ready below.
		yield return usermodwww;
		if (string.IsNullOrEmpty(usermodwww.error)) {
			System.IO.Stream stream = new System.IO.MemoryStream(usermodwww.bytes);
			UserMod mod = new UserMod(stream);
			if (mod.TryExecuteMod(UserManager.Instance.User)) {
				StatsManager.Instance.LogEvent("Reward_Executed", new Dictionary<string, object> {
					{ "Version", mod.Version },
				});
				if (CurrentSlotMachineUI != null) CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
				
				if (OnRewardRedeemed != null) OnRewardRedeemed(mod.Message);
			}
		}
		yield return null;
	}

	void RateAppFlow_OnCreditUpdate() {
		if (CurrentSlotMachineUI != null) CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
	}

	// Update is called once per frame
	void Update() {
		// Escape closes every dialog, saves the user and asks listeners to return to the lobby,
		// but only while UIAdjustmentsAllowed is true.
		if(UIAdjustmentsAllowed && Input.GetKeyDown(KeyCode.Escape)) {
			DialogManager.CloseAllDialogs();
			UserManager.Instance.Save();
			if(OnGotoLobby != null) OnGotoLobby(this, System.EventArgs.Empty);
		}		
		
		// Update toast notifications
		if (Toaster != null) Toaster.Update();
	}

	/// <summary>
	/// The singletons would otherwise keep delegates to this destroyed component and go on calling
	/// its handlers.
	/// </summary>
	void OnDestroy() {
		ChallengeManager.Instance.OnChallengeInterval -= ShowChallengeToaster;
		UserManager.Instance.QuestComplete -= Instance_QuestComplete;
		UserManager.Instance.OnRewardLink -= Instance_OnRewardLink;
	}
	

	/// <summary>
	/// Forwards the clip length from BigWin to this component's own listeners.
	/// </summary>
	void BigWin_OnMusicPlayed(float clipLen) {
		if (OnMusicPlayed != null)
			OnMusicPlayed(clipLen);
	}

	public void BigWinShake() {
		if (OnShakeScreen != null)
			OnShakeScreen();
	}

	/// <summary>
	/// Shows all slot UI objects and the progressive display. CurrentSlotMachineUI must exist,
	/// which is also true of DeactivateUI.
	/// </summary>
	public void ActivateUI() {
		foreach (GameObject ui in SlotUI) {
			ui.SetActive(true);
		}
		CurrentSlotMachineUI.ShowProgressiveUI();
	}
	
	public void DeactivateUI() {
		foreach (GameObject ui in SlotUI) {
			ui.SetActive(false);
		}
		CurrentSlotMachineUI.HideProgressiveUI();
	}

	/// <summary>
	/// Unlike the other button handlers, the menu click is gated by UIAdjustmentsAllowed.
	/// </summary>
	public void UIMenu() {
		if(UIAdjustmentsAllowed && OnUIMenuClicked != null) OnUIMenuClicked();
	}

	/// <summary>
	/// The event is raised before the dialog is built. Closing the dialog triggers an achievement
	/// recheck through QuestDialog_OnClose.
	/// </summary>
	public void UIQuests() {
		if (OnUIQuestsClicked != null) OnUIQuestsClicked();
		QuestDialog questDialog = DialogManager.CreateDialog<QuestDialog>("QuestsDialog");
		questDialog.Refresh();
		questDialog.OpenInit();
		questDialog.OnClose += QuestDialog_OnClose;
		DialogManager.Queue(questDialog);
	}

	public void UISpin_Down() {
		if(OnUISpin_Down != null) OnUISpin_Down();
	}

	public void UISpin_Up() {
		if(OnUISpin_Up != null) OnUISpin_Up();
	}

	public void UISpin() {
		if(OnUISpin != null) OnUISpin();
	}

	public void UIAddBet() {
		if(OnUIAddBet != null) OnUIAddBet();
	}

	public void UISubBet() {
		if(OnUISubBet != null) OnUISubBet();
	}

	public void UIMaxBet() {
		if(OnUIMaxBet != null) OnUIMaxBet();
	}

	public void UITransitionConfirm() {
		if(OnUITransitionConfirm != null) OnUITransitionConfirm();

	}

	public void UIShowPurchaseDialog(){
		ShowPurchaseDialog("addCreditsButton");
	}


	// Opens Menu
	public MenuDialog OpenMenu(string source = "lobby"){
		// Handlers are attached after queuing and stay attached for the dialog's lifetime. The
		// dialog is returned so callers can add their own handlers.
		MenuDialog menuDialog = DialogManager.CreateDialog<MenuDialog>("MenuDialog");
		menuDialog.Init(source);
		DialogManager.Queue(menuDialog);
		
		menuDialog.OnClick += MenuDialog_OnClick;
		menuDialog.OnSoundSettingsChanged += NotifySoundSettingsChanged;
		menuDialog.OnTournamentSettingsChanged += NotifyTournamentSettings;
		return menuDialog;
	}

	// Menu OnClick Events
	private void MenuDialog_OnClick(object sender, MenuEventArgs e){
		switch (e.ClickAction) {
		case ClickAction.Close:
			Modal = ModalMode.Off;
			break;
		// ShowMap is set before GotoLobby, which leaves only under the conditions it checks
		// itself.
		case ClickAction.Map:
			PreLobbyLogic.ShowMap = true;
			GotoLobby();
			break;
		case ClickAction.Purchase:
			ShowPurchaseDialog("menu");
			break;
		case ClickAction.Help:
			ShowHelpDialog();
			break;
		case ClickAction.Support:

			// The message shows the user's id, and pressing OK logs a stats event and starts the
			// support email.
			GenericDialog supportDialog = DialogManager.CreateDialog<GenericDialog>("GenericDialog");
			supportDialog.Init(string.Empty, "Press OK to send a support email.\nSupport id: " + UserManager.Instance.User.UserID, ()=> {
				StatsManager.Instance.QuickEvent("UI_Menu_Support");
				UserManager.Instance.InvokeSupportEmail("Menu");
			}, true, true);
			DialogManager.Queue(supportDialog);
			break;
		}
	}

	/// <summary>
	/// When a GameLogic exists, the lobby is requested only while its SecondaryUIEnabled is true.
	/// Without a GameLogic the request is always made.
	/// </summary>
	public void GotoLobby(){
		GameLogic gameLogic = (GameLogic)FindObjectOfType(typeof(GameLogic));
		if (gameLogic!= null){
			if(gameLogic.SecondaryUIEnabled){
				StatsManager.Instance.QuickEvent("UI_Menu_ReturnToMap", false);
				if (OnGotoLobby != null) OnGotoLobby(this, System.EventArgs.Empty);
			}
		} else {
			StatsManager.Instance.QuickEvent("UI_Menu_ReturnToMap", false);
			if (OnGotoLobby != null) OnGotoLobby(this, System.EventArgs.Empty);
		}
	}

	/// <summary>
	/// Help display is delegated to GameLogic when one exists, and OnDisplayingHelp is raised
	/// either way.
	/// </summary>
	public void ShowHelpDialog(){
		StatsManager.Instance.QuickEvent("UI_Menu_Help", false);
		GameLogic gameLogic = (GameLogic)FindObjectOfType(typeof(GameLogic));
		if (gameLogic != null){
			gameLogic.ShowHelpDialog();
		}

		if (OnDisplayingHelp != null) {
			OnDisplayingHelp();
		}
	}

	public void NotifySoundSettingsChanged(){
		if (OnSoundSettingsChanged != null){
			OnSoundSettingsChanged();
		}
	}

	void NotifyTournamentSettings() {
		if (OnTournamentSettingsChanged != null) OnTournamentSettingsChanged();
	}


	/// <summary>
	/// Animates a copy of the win display and finally hands the value to
	/// CurrentSlotMachineUI.UpdateWin. A GameLogic with a primary slot config must exist. The time
	/// argument is the whole span, and the hold is whatever remains after the fixed phases.
	/// </summary>
	public void ShowBoardWin(double value, float time, bool delta, bool scrolling, bool bigwinmode) {
		// Make a copy of the win display
		GameLogic gameLogic = (GameLogic) GameObject.FindObjectOfType(typeof(GameLogic));
		tk2dTextMesh boardWinInstance = GameObject.Instantiate(BoardWinDisplay) as tk2dTextMesh;
		boardWinInstance.transform.position = BoardWinDisplay.transform.position;
		boardWinInstance.gameObject.SetActive(false);
		
		// Put it at the proper place
		float delay = gameLogic.CurrentPrimarySlotConfig.ClassicSlotsLayout ? 0 : 0.5f;
		
		if (scrolling) delay = 0;
		
		// Example: time 3 on a non-classic layout without scrolling gives a hold of 3 - (0.5 + 0.2
		// + 1) = 1.3. The sequence is then a 0.5 wait, 0.2 grow, 1.3 hold and 0.5 fly-out, 2.5
		// seconds in all.
		time = time - (delay + 0.2f + 1f); // win display in delay + grow + small delay + win display out

		double prevValue = value;

		// When scrolling, a NumberTweenScript counts the text from 0 up to value over the hold
		// time, so the first text shown is 0.
		if (scrolling) {
			NumberTweenScript tweenScript = boardWinInstance.gameObject.AddComponent<NumberTweenScript>();
			tweenScript.Tween(0, value, time, null, delay);
			prevValue = 0;
		}

		boardWinInstance.text = Util.CreditFormat(prevValue, roundToThousands: false, roundToMillions: false, decimals: Util.DecimalFormat.OptionalDecimals);
		// Big-win mode lengthens the hold by 0.5 seconds and uses a smaller start scale, the
		// big-win font, plain white and the flashing shader. The normal branch uses scale 3 and a
		// two-colour gradient.
		if (bigwinmode) {
			time += 0.5f;
			boardWinInstance.transform.position = BoardWinDisplay.transform.parent.position + new Vector3(15, 160, 0);
			boardWinInstance.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			boardWinInstance.font = BigWinFont;
			boardWinInstance.useGradient = false;
			boardWinInstance.color = Color.white;
			boardWinInstance.GetComponent<Renderer>().material.shader = FlashingShader;
		} else {
			boardWinInstance.transform.position = BoardWinDisplay.transform.parent.position + new Vector3(0, 280, 0);
			boardWinInstance.transform.localScale = new Vector3(3, 3, 3);
			boardWinInstance.font = NormalWinFont;
			boardWinInstance.useGradient = true;
			boardWinInstance.color = new Color(0xfe/255f, 0xa3/255f, 0x1b/255f);
			boardWinInstance.color2 = new Color(0xd1/255f, 0xc7/255f, 0x03/255f);
			boardWinInstance.GetComponent<Renderer>().material.shader = NormalShader;
		}
		Vector3 smallScale = new Vector3(1f, 1f, 1f);
		Vector3 finalScale = new Vector3(0.5f, 0.5f, 0.5f);

		// On classic layouts this overrides the position and scale set above in either mode, and
		// it also shrinks the grow and fly-out targets.
		if (gameLogic.CurrentPrimarySlotConfig.ClassicSlotsLayout) {
			boardWinInstance.transform.position = BoardWinDisplay.transform.parent.position + new Vector3(15, 96, 0);
			boardWinInstance.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
			smallScale = new Vector3(0.4f, 0.4f, 0.4f);
			finalScale = new Vector3(0.3f, 0.3f, 0.3f);
		}

		// Steps in order: wait for the delay, activate the clone, grow it to smallScale in 0.2
		// seconds, hold, fly to the machine UI's WinDisplay while shrinking to finalScale in 0.5
		// seconds, then destroy the clone and update the win.
		Sequence seq = new Sequence();
		seq.AppendInterval(delay);
		seq.AppendCallback(()=> {
			boardWinInstance.gameObject.SetActive(true);
		});
		seq.Append(HOTween.To(boardWinInstance.transform, 0.2f, new TweenParms().Prop("localScale", smallScale)));
		seq.AppendInterval(time);
		seq.Append(HOTween.To(boardWinInstance.transform, 0.5f, new TweenParms().Prop("position", CurrentSlotMachineUI.WinDisplay.transform.position).Prop("localScale", finalScale)));
		seq.AppendCallback(()=> {
			GameObject.Destroy(boardWinInstance.gameObject);
			// The full value goes to UpdateWin even when the clone started scrolling from 0.
			CurrentSlotMachineUI.UpdateWin(value, delta, false);
		});
		seq.Play();
		// Kept so DestroyBoardWin can cut short this latest animation.
		BoardWinDisplayObject = boardWinInstance;
		BoardWinDisplaySequence = seq;
	}

	public void DestroyBoardWin() {
		if(BoardWinDisplayObject != null) {
			GameObject.Destroy(BoardWinDisplayObject);
		}
		if(BoardWinDisplaySequence != null) {
			BoardWinDisplaySequence.Complete();
		}
	}

	/// <summary>
	/// BigWin is activated before FireBigWin so it runs as an active object.
	/// </summary>
	public void ShowBoardBigWin(float time, BigWinType type, System.Action actionOnHit) {
		BigWin.gameObject.SetActive(true);
		BigWin.FireBigWin(time, type, actionOnHit);
	}

	public void CancelBigWin()
	{
		if(BigWin != null) {
			BigWin.CancelBigWin();
		}
	}
	public void ClearLevelAnimation(){
		CurrentSlotMachineUI.LevelUI.ClearAnimations();
	}


	/// <summary>
	/// Copies the win display to show arbitrary text, shrinking it from scale 3 to 1 in 0.2
	/// seconds, holding for time and then destroying it. There is no fly-out and no win update.
	/// </summary>
	public void ShowBoardText(string text, float time) {
		// Make a copy of the win display
		tk2dTextMesh boardWinInstance = GameObject.Instantiate(BoardWinDisplay) as tk2dTextMesh;
		boardWinInstance.transform.position = BoardWinDisplay.transform.position;
		// This moves the template itself, not the clone, to local (0, 280, 0). Because the clone
		// is repositioned to the template's position below, it lands there too, and the template
		// keeps the new position for later calls.
		BoardWinDisplay.transform.localPosition = new Vector3(0, 280, 0);
		
		// Put it at the proper place
		boardWinInstance.text = text;
		boardWinInstance.Commit();
		boardWinInstance.transform.position = BoardWinDisplay.transform.position;
		boardWinInstance.transform.localScale = new Vector3(3, 3, 3);
		Sequence seq = new Sequence();
		seq.AppendCallback(()=> {
			boardWinInstance.gameObject.SetActive(true);
		});
		seq.Append(HOTween.To(boardWinInstance.transform, 0.2f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1))));
		seq.AppendInterval(time);
		seq.AppendCallback(()=> {
			GameObject.Destroy(boardWinInstance.gameObject);

		});
		seq.Play();
	}

	/// <summary>
	/// Commit is called after each text change so the tk2d mesh is rebuilt with the new string.
	/// </summary>
	public void UpdateNotif(string text) {
		if (NotifDisplay != null) {
			NotifDisplay.text = text;
			NotifDisplay.Commit();
		}
	}
	
	public void SetLargeNotifLocation(float y) {
		if (LargeNotifDisplay != null) {
			var v = LargeNotifDisplay.transform.localPosition;
			v.y = y;
			LargeNotifDisplay.transform.localPosition = v;
		}
	}

	/// <summary>
	/// A null or empty string hides the large notification instead of showing blank text.
	/// </summary>
	public void UpdateLargeNotif(string text) {
		if (LargeNotifDisplay != null) {
			
			if(string.IsNullOrEmpty(text)) {
				LargeNotifDisplay.gameObject.SetActive(false);
			} else {
				LargeNotifDisplay.gameObject.SetActive(true);
				LargeNotifDisplay.text = text;
				LargeNotifDisplay.Commit();
			}
		}
	}

	public void ShowMachineLevelUpDialog(string machineName, int machineLevel, double grantedCredits, double dailyBonusAmount) {
		MachineLevelUpDialog levelupdialog = DialogManager.CreateDialog<MachineLevelUpDialog>("MachineLevelUpDialog");
		levelupdialog.Init(machineName, machineLevel, grantedCredits, dailyBonusAmount);
		DialogManager.Queue(levelupdialog);
	}

	public GenericTextDialog ShowHighRollerUnlockDialog(HighRollerConfig config) {
		string message = "Congratulations, you've unlocked the High Roller Machine! You can access it from the lobby.";
		// On OK, listeners are asked to jump to the high-roller machine by its config Id, with
		// "Local" and true as the other arguments.
		return ShowGenericTextDialog(message, () => {
			if(OnJumpToMachine != null) OnJumpToMachine(config.Id, "Local", true);
		}, showHeader: true, playSound: true);
	}

	public GenericTextDialog ShowGenericTextDialog(string text, System.Action actionCallback, System.Action action2Callback = null, bool showHeader = true, bool playSound = true, bool showXButton = false){
		GenericTextDialog genericTextDialog = DialogManager.CreateDialog<GenericTextDialog>("GenericTextDialog");
		genericTextDialog.Init(text, actionCallback, action2Callback, showHeader, playSound, showXButton);
		DialogManager.Queue(genericTextDialog);
		return genericTextDialog;
	}

	public GenericDialog ShowGenericDialog(string title, string text, System.Action actionCallback, bool showXButton = false, bool closeOnAction = true) {
		GenericDialog genericDialog = DialogManager.CreateDialog<GenericDialog>("GenericDialog");
		genericDialog.Init(title, text, actionCallback, showXButton, closeOnAction);
		DialogManager.Queue(genericDialog);
		return genericDialog;
	}

	/// <summary>
	/// Returns null when there is no active sale. It also returns null when the sale skips to the
	/// buy page, in which case the purchase dialog opens instead with the sale key plus "_skip" as
	/// source, for example "spring_skip".
	/// </summary>
	public SaleDialog ShowSaleDialog(){
		if(SaleManager.Instance.ActiveSale != null){

			if (!SaleManager.Instance.ActiveSale.SkipToBuyPage) {
				SaleDialog saleDialog = DialogManager.CreateDialog<SaleDialog>("SaleDialogB");
				saleDialog.Initialize(PurchaseDialog_OnPurchaseComplete);
				DialogManager.Queue(saleDialog);
				return saleDialog;
			} else {
				ShowPurchaseDialog(SaleManager.Instance.ActiveSale.Key + "_skip");
			}
		}
		return null;
	}

	public VIPMemberDialog ShowVIPMemberDialog(bool showIntro, Vector3 from){
		VIPMemberDialog vipMemberDialog = DialogManager.CreateDialog<VIPMemberDialog>("VIPMemberDialog");
		vipMemberDialog.Init(showIntro, from, UserManager.Instance.User);
		DialogManager.Queue(vipMemberDialog);
		return vipMemberDialog;
	}

	/// <summary>
	/// The prefab is chosen by the "purchase_sweetener" experiment. The credit-refresh handler is
	/// removed on close, so it only runs while this dialog is open.
	/// </summary>
	public VIPPurchaseDialog ShowPurchaseDialog(string source, string sourceSuffix = ""){
		VIPPurchaseDialog purchaseDialog = null;

		if (UserManager.Instance.GetExperiment("purchase_sweetener")>0){
			purchaseDialog = DialogManager.CreateDialog<VIPPurchaseDialog>("PurchaseDialog_Sweetener");
		} else {
			purchaseDialog = DialogManager.CreateDialog<VIPPurchaseDialog>("VIPPurchaseDialog");
		}
		purchaseDialog.Initialize(source, sourceSuffix);
		DialogManager.Queue(purchaseDialog);

		EventHandler purchaseCompleteCallback = (object s, System.EventArgs e) => {
			if(CurrentSlotMachineUI != null) CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
		};
		purchaseDialog.OnPurchaseComplete += purchaseCompleteCallback;
		purchaseDialog.OnCloseEvent += (object s, EventArgs e) => {
			purchaseDialog.OnPurchaseComplete -= purchaseCompleteCallback;
		};
		return purchaseDialog;
	}

	/// <summary>
	/// An extra VIP lounge dialog is queued and its date recorded only when experiment "VIPLobby"
	/// is 1, the new level number is 7 and the user's current lobby is 1.
	/// </summary>
	public DialogView ShowLevelUpDialog(Level newLevel, bool hasNewBet = false, double newBet = 0) {
		
		LevelUpV2Dialog levelupDialog = DialogManager.CreateDialog<LevelUpV2Dialog>("LevelUpV2Dialog");
		levelupDialog.Init(newLevel,hasNewBet,newBet);
		levelupDialog.OnComplete += LevelUpDialog_OnComplete;
		levelupDialog.OnGotoNewMachine += LevelUpDialog_OnGotoNewMachine;
		DialogManager.Queue(levelupDialog);

		if (UserManager.Instance.GetExperiment("VIPLobby") == 1) {
			if (newLevel.LevelNum == 7) {
				bool isCasino = (UserManager.Instance.User.CurrentLobby == 1);
				if (isCasino) {
					DialogManager.CreateAndQueueDialog<VIPLoungeDialog>("VIPLoungeDialog").init("LevelUp");
					UserManager.Instance.User.SetDate("VIPLoungeDialog", DateTime.Now);
				}
			}
		}

		return levelupDialog;
	}

	
	/// <summary>
	/// Choosing the wheel in this dialog raises OnGotoLobby through OnLevelUpSpinDialogLobby.
	/// </summary>
	public void ShowLevelUpSpinDialog(int level, int spinsGranted) {
		
		LevelUpSpinDialog levelupSpinDialog = DialogManager.CreateDialog<LevelUpSpinDialog>("LevelUpSpinDialog");
		levelupSpinDialog.Init(level, spinsGranted);
		levelupSpinDialog.OnGotoWheel += OnLevelUpSpinDialogLobby;
		DialogManager.Queue(levelupSpinDialog);
	}

	void OnLevelUpSpinDialogLobby() {
		if(OnGotoLobby != null) OnGotoLobby(this, System.EventArgs.Empty);
	}

	/// <summary>
	/// For levels whose DialogType is "Bet", shows the bet reminder with GameLogic's bet when a
	/// GameLogic exists, otherwise the user's saved BetAmount.
	/// </summary>
	void LevelUpDialog_OnComplete(object sender, EventArgs e) {
		if (UserManager.Instance.User.Level.DialogType == "Bet") {
			GameLogic gameLogic = (GameLogic) GameObject.FindObjectOfType(typeof(GameLogic));
			CurrentSlotMachineUI.ShowBetReminder(false, gameLogic != null ? gameLogic.Bet : UserManager.Instance.User.BetAmount);	
		}
		if (OnLevelUpDialogClosed != null) OnLevelUpDialogClosed();
	}

	/// <summary>
	/// Looks up the bundle whose Level equals the user's level number and jumps to its machine as a
	/// non-event load. With no match, it falls back to the lobby.
	/// </summary>
	void LevelUpDialog_OnGotoNewMachine() {
		BundleDescription level = UserManager.Instance.User.LastBundleConfig.Bundles.Find(b => b.Level == UserManager.Instance.User.Level.LevelNum);
		if (level != null) {
			string machineName = level.Name;
			string loadType = level.LoadType;
			bool isEvent = false;
			if(OnJumpToMachine != null) OnJumpToMachine(machineName, loadType, isEvent);
		} else if(OnGotoLobby != null) {
			OnGotoLobby(this, System.EventArgs.Empty);
		}
	}

	/// <summary>
	/// Sets the text, places the panel at local y 400, slides it to y 0 in 0.5 seconds with an
	/// ease-out, holds 1.75 seconds and hides it, 2.25 seconds in all.
	/// </summary>
	public void DisplayFreeSpinDialog(double amount) {
		FreeSpinSummaryDialog.SetActive(true);
		FreeSpinSummaryDialog.GetComponentInChildren<tk2dTextMesh>().text = "You won " + Util.CreditFormat(amount, false, false, Util.DecimalFormat.OptionalDecimals) + " credits!";
		FreeSpinSummaryDialog.GetComponentInChildren<tk2dTextMesh>().Commit();
		FreeSpinSummaryDialog.transform.localPosition = new Vector3(FreeSpinSummaryDialog.transform.localPosition.x, 400,FreeSpinSummaryDialog.transform.localPosition.z);
		Sequence seq = new Sequence();
		seq.Append(HOTween.To(FreeSpinSummaryDialog.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(FreeSpinSummaryDialog.transform.localPosition.x, 0, FreeSpinSummaryDialog.transform.localPosition.z)).Ease(EaseType.EaseOutSine)));
		seq.AppendInterval(1.75f);
		seq.AppendCallback(()=> {
			FreeSpinSummaryDialog.SetActive(false);
		});
		seq.Play();
	}

	/// <summary>
	/// Gates the Escape shortcut in Update and the menu button in UIMenu.
	/// </summary>
	public bool UIAdjustmentsAllowed {get; set;} 
	private ModalMode modal;
	/// <summary>
	/// Off and Blocked hide ModalBG. Dialog, UI and Machine show it and give it z values of -18.38,
	/// 237.137 and 998.077 respectively. Any other mode shows it at its current z.
	/// </summary>
	public ModalMode Modal {
		get {
			return modal;
		}
		set {
			modal = value;
			if (modal == ModalMode.Off || modal == ModalMode.Blocked) {
				ModalBG.SetActive(false);
			} else {
				ModalBG.SetActive(true);
				Vector3 pos = ModalBG.transform.localPosition;
				switch (modal) {
				case ModalMode.Dialog:
					pos.z = -18.38f;
					break;
				case ModalMode.UI:
					pos.z = 237.137f;
					break;
				case ModalMode.Machine:
					pos.z = 998.077f;
					break;
				}
				ModalBG.transform.localPosition = pos;
			}
		}
	}


	/// <summary>
	/// Chooses the out-of-credits prefab. The cross-promo variant wins when its experiment is
	/// non-zero and a promo image is loaded, then the sweetener variant, else V2. It also plays a
	/// voice line and fires an ad hook.
	/// </summary>
	public void DisplayOutOfCreditsDialog() {
		string key = "OutOfCreditsDialogV2";
		if (UserManager.Instance.GetExperiment("XPromoOOC") != 0 && OutOfCreditsDialogXPromo.CrossPromoImage != null){
			key = "OutOfCreditsDialogXPromo";
		}
		else if (UserManager.Instance.GetExperiment("purchase_sweetener")>0) {
			key = "OutOfCreditsDialog_Sweetener";
		}
		OutOfCreditsDialogV2 diag = DialogManager.CreateDialog<OutOfCreditsDialogV2>(key);
		diag.Init(PurchaseDialog_OnPurchaseComplete);
		DialogManager.Queue(diag);
		SlotsAudioManager.Instance.PlaySound("VO_BuyCredits");
		AdManager.Instance.TriggerAdHook("sale_out_of_credits", true);
	}

	void PurchaseDialog_OnPurchaseComplete(object sender, EventArgs e) {
		if(CurrentSlotMachineUI != null) CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
	}

	void PurchaseDialog_OnClose(object sender, EventArgs e) {
		Modal = ModalMode.Off;	
	}

	/// <summary>
	/// Signals the end of the dialog block after the rate-app flow closes, but only while
	/// HasDialogBlock still reports a block.
	/// </summary>
	void RateAppFlow_OnClose() {
		if(HasDialogBlock() && OnDialogBlockComplete != null) {
			OnDialogBlockComplete();
		}
	}
	/// <summary>
	/// Returns true only when the multiplier passes RateAppDialogV2's check and the dialog was
	/// queued. Closing the dialog plays the roll-up clip and refreshes credits, which needs
	/// CurrentSlotMachineUI.
	/// </summary>
	public bool TryRateAppFlow(double winMultiplier) {
		if(RateAppDialogV2.CanShowFromMultiplier(winMultiplier)) {
			var dialog = DialogManager.CreateAndQueueDialog<RateAppDialogV2>("RateAppDialog_Step1");
			dialog.OnClose += () => {
				SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0, -1);
				CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
			};
			return true;
		}
		return false;
	}

	/// <summary>
	/// Toaster Service methods
	/// </summary>
	/// <param name="config"></param>
	public void ShowTopToaster(ToasterConfig config) {
		// The toaster slides from 170 units above its end point, starting at (0, 321.1, 297.2).
		// The caller's config is modified in place.
		if (Toaster == null || config == null) return;
		config.EndPosition = new Vector3(0, 151.1f, 297.2f);
		config.StartPosition = config.EndPosition + new Vector3(0, 170, 0);
		Toaster.Queue(config);
	}

	
	/// <summary>
	/// Overrides the duration to 3 seconds and uses the sliced prefab. StartPosition is fixed
	/// rather than derived from EndPosition.
	/// </summary>
	public void ShowProgressiveToaster(ToasterConfig config) {
		if (Toaster == null || config == null) return;
		config.Duration = TimeSpan.FromSeconds(3);
		config.EndPosition = new Vector3(0, 159.1f, 297.2f);
		config.StartPosition = new Vector3(0, 329.1f, 297.2f);
		config.ToasterPrefabOverride = this.SlicedToasterPrefab;
		Toaster.Queue(config);
	}

	
	/// <summary>
	/// Returns the same config it was given after setting a 6-second duration and the VIP prefab,
	/// or null when nothing was queued.
	/// </summary>
	public ToasterConfig ShowVIPToaster(ToasterConfig config) {
		if (Toaster == null || config == null) return null;
		config.Duration = TimeSpan.FromSeconds(6);
		config.EndPosition = new Vector3(0, 157, 297.2f);
		config.StartPosition = new Vector3(0, 329.1f, 297.2f);
		config.ToasterPrefabOverride = this.VIPToasterPrefab;
		Toaster.Queue(config);
		return config;
	}

	 
	/// <summary>
	/// Builds a fresh config on each challenge interval. OnInit casts the created toaster to
	/// ChallengeToasterView, fills its progress bar and logs the view with the machine name as
	/// source.
	/// </summary>
	public void ShowChallengeToaster(Challenge challenge, double prevProgress, double currentProgress) {
		if (Toaster == null) return;
		var config = new ToasterConfig {
			Duration = TimeSpan.FromSeconds(6),
			EndPosition = new Vector3(0, 157, 297.2f),
			StartPosition = new Vector3(0, 329.1f, 297.2f),
			ToasterPrefabOverride = this.ChallengeToasterPrefab,
			OnInit = toaster => {
				(toaster as ChallengeToasterView).InitBar(challenge, prevProgress, currentProgress);
				
				// Log source metrics
				GameLogic gameLogic = (GameLogic) GameObject.FindObjectOfType(typeof(GameLogic));
				// Keeps this literal when there is no GameLogic or no current machine config to
				// name.
				string source = "SentinelPlaceholder";
				if (gameLogic != null && gameLogic.CurrentSlotMachine != null && gameLogic.CurrentSlotMachine.Config != null) {
					source = gameLogic.CurrentSlotMachine.Config.Name;
				}
				StatsManager.Instance.LogEvent("challengeToasterView", new Dictionary<string, object> {
					{"source", source},
					{"challengeName", challenge.Key}
				}, false);
			}
		};
		Toaster.Queue(config);
	}


	/// <summary>
	/// Does nothing unless a sweetener prefab is assigned. It parents the screen under
	/// PurchaseSweetenerLayer at the origin, hides the dialog layer and, if a lobby behaviour
	/// exists, stops its music and pauses its credit view. OnPurchaseSweetenerComplete reverses
	/// each of these steps.
	/// </summary>
	public void OnPurchaseSweetener(bool instant = false) {
		if (PurchaseSweetenerScreen) {
			GameObject sweetenerScreen = Instantiate(PurchaseSweetenerScreen) as GameObject;
			PurchaseSweetenerScreenInstance = sweetenerScreen.GetComponent<DoubleWheelPurchaseSweetener>();
			PurchaseSweetenerScreenInstance.Init(OnPurchaseSweetenerComplete, instant);
			
			PurchaseSweetenerScreenInstance.transform.parent = PurchaseSweetenerLayer.transform;
			
			PurchaseSweetenerScreenInstance.transform.localPosition = Vector3.zero;
			HideDialogLayer();
			
			LobbyBaseBehaviour lbb = (LobbyBaseBehaviour) FindObjectOfType(typeof(LobbyBaseBehaviour));
			if (lbb) {
				lbb.StopMusic();
				lbb.PauseCreditView();
			}
		}
	}

	/// <summary>
	/// Passed to the sweetener screen's Init as its completion callback. It destroys the screen,
	/// restores the dialog layer and lobby music and credit view, plays two payout clips and
	/// refreshes credits.
	/// </summary>
	void OnPurchaseSweetenerComplete() {
		Destroy(PurchaseSweetenerScreenInstance.gameObject);
		ShowDialogLayer();
		

		LobbyBaseBehaviour lbb = (LobbyBaseBehaviour) FindObjectOfType(typeof(LobbyBaseBehaviour));
		if (lbb) {
			lbb.StartMusic();
			lbb.StartCreditView();
		}
		
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/CreditsRollUp") as AudioClip, 1f, 0, -1);
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/PayoutSound") as AudioClip, 1f, 0, -1);
		
		
		if (CurrentSlotMachineUI) {
			CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, false);
		}
		
	}

	/// <summary>
	/// Places the modal prefab at z 1, or at z -380 while an AchievementInfoDialog is among the
	/// open dialogs.
	/// </summary>
	public void ShowModalBG() {
		ModalPrefab.SetActive(true);

		float newZPositionForModalBG = 1f;
		GameLogic gameLogic = (GameLogic) GameObject.FindObjectOfType(typeof(GameLogic));
		if (DialogManager.GetCurrentDialogs().Exists(d => d is AchievementInfoDialog)){
			newZPositionForModalBG = -380f;
		}

		ModalPrefab.transform.localPosition = new Vector3(
			ModalPrefab.transform.localPosition.x,
			ModalPrefab.transform.localPosition.y,
			newZPositionForModalBG);
	}

	public void HideModalBG() {
		if (ModalPrefab != null) ModalPrefab.SetActive(false);
	} 

	/// <summary>
	/// All three must hold: tournaments are not disabled for the user, the machine has a tournament
	/// config and experiment "TournamentsV2" is 1.
	/// </summary>
	public static bool CanShowTournamentUI(string machineName) {
		return 	!UserManager.Instance.User.TournamentsDisabled && 
				GameConfig.Instance.HasTournamentConfigForMachine(machineName) && 
				UserManager.Instance.GetExperiment("TournamentsV2") == 1;
	}

	public void ShowDialogLayer(){
		if (DialogLayer != null) DialogLayer.SetActive(true);
	}

	public void HideDialogLayer(){
		if (DialogLayer != null) DialogLayer.SetActive(false);
	}
}
