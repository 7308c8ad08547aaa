/*
 * Runs one on-screen slot machine. Start loads a slot configuration asset chosen by the user's
 * experiment values and builds the matching machine model and state machine. It then creates the
 * reel views and places each reel at a configured or random start position. Gameplay leaves
 * through events such as spin, reel touched, spin complete and animation complete, and comes back
 * in through calls such as StopSpinning and DisplayAnimation. DisplayAnimation branches on the
 * animation's runtime type to drive highlights, payline trails, borders, doobers, dialogs and
 * sticky-symbol updates. The per-cell effect grids from BuildEffects, the spawned prefabs and the
 * rendered lines are shared state that StopAnimations clears between results, while Update runs a
 * timer queue and optional drag-to-spin input.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Engine.Config;
using System.Linq;
using Holoville.HOTween.Core;
using Assets.SlotMachineLogic;
using Holoville.HOTween;
using Engine;
using TriggerPoint = BGManager.TriggerPoint;

/// <summary>
/// A screen behaviour whose inherited StateMachine is replaced in Start by a slots state machine
/// built around this view. The Reels, Config and Machine members are valid only once Start has
/// finished.
/// </summary>
public class SlotMachineView : ScreenBehavior {

	public GameObject Content;
	
	/// <summary>
	/// Reel area in Content-local space. x and y are the top-left corner, z is the total width and
	/// w is the total height, and rows go down in y. Example: z = 500 with 5 reels gives reels 100
	/// units wide, and w = 300 with 3 visible rows gives rows 100 units high.
	/// </summary>
	public Vector4 ReelRect;
	
	public tk2dTextMesh PaylineWinDisplay;
	public GameObject PaylineRenderer;
	public GameObject BorderRenderer;
	
	/// <summary>
	/// When true, win display draws an animated box around each winning cell instead of payline
	/// trails, and shows the line's payout next to the middle reel.
	/// </summary>
	public bool DisplayBordersOnWin;
	
	public GameObject StaticPaylineRenderer;
	
	public GameLogic GameLogic;
	
	public GameObject DooberSpawnerPrefab;
	public GameObject DooberTarget;
	
	public string MachineName;
    public string SlotConfigName;
	
	public GameObject HighlightEffect;
	public tk2dSpriteAnimation AnimationLibrary;
	
	public GameObject BGDim;
	
	public SwapAnimationDoober SwapAnimationDoober;
	
	public SymbolBGEffect SymbolBGEffectPrefab;
	
	public GameObject SyncHiddenPrefab;
	
	/// <summary>
	/// When set, Start records this config as GameLogic's primary slot config and may open the help
	/// dialog.
	/// </summary>
	public bool IsPrimarySlot;

	public Doober ResourceGrantDoober;
	public List<GameObject> ResourceGrantEffects;

	public UILogic UI;

	public bool IsProgressive;
	public GameObject ReplayShakeAnimation;
	public GameObject ReplaySpinAnimation;
	public GameObject ReplayFailAnimation;
	public AudioClip ReplayShakeAudio;
	public AudioClip ReplaySpinAudio;
	public AudioClip ReplayFailAudio;

	public GameObject MeltingAnimation;
	public GameObject RespinLandingAnimation;
	public GameObject RespinMachineAnimation;
	/// <summary>
	/// Holds at most one machine-wide respin animation. SpinningComplete creates it while a melting
	/// buff still has turns left and destroys it when the turns reach zero.
	/// </summary>
	private GameObject _respinMachineAnimationInstance;
	public AudioClip RespinMachineAudio;

	/// <summary>
	/// StopSpinning picks an entry by its respinCurve argument. An index past the end passes a null
	/// curve to the reel.
	/// </summary>
	public List<AnimationCurve> RespinStopCurve = new List<AnimationCurve>();
	public float RespinStopDuration = 1.0f;
	
	/// <summary>
	/// Scratch list of due timer entries. Due entries are removed from TimerQueue only after the
	/// scan, because removing from a List inside its own foreach throws.
	/// </summary>
	private List<TimerEntry> _matchedTimerEntries = new List<TimerEntry>();
	
	/// <summary>
	/// Result of the last reel's CompleteSpinAt, passed into the next reel's stop so landing zones
	/// chain across reels. It is reset to zero when reel 0 stops.
	/// </summary>
	private int _minLandingZone = 0;
	/// <summary>
	/// Indexed [reel][visible row]. BuildEffects fills it and ExpGrantAnimation and resource grants
	/// look up emitters by cell.
	/// </summary>
	private List<List<DooberEmitter>> _dooberSpawners;
	private List<List<SymbolBGEffect>> _bgEffects;
    private List<List<Highlight>> _symbolHighlights;
	private List<Highlight> _reelHighlights;
	/// <summary>
	/// Indexed [super symbol size - 1][entry], with one entry added per reel for each configured
	/// super symbol of that size.
	/// </summary>
	private List<List<Highlight>> _superSymbolHighlights;
	
	public bool DisableClipping = false;
	
	/// <summary>
	/// Start computes these from the initial local position, and SetPosition switches between them.
	/// </summary>
	private Vector3 DefaultPosition;
	private Vector3 TournamentPosition;
	private Vector3 TabletTournamentPosition;

	public SlotConfig Config;
	private User User;
	/// <summary>
	/// Pending delayed callbacks, each holding an absolute Time.fixedTime deadline. AddTimerEntry
	/// fills it and Update drains it.
	/// </summary>
	private List<TimerEntry> TimerQueue;

	private GameObject ReplayShakeAnimationInstance;
	private GameObject ReplaySpinAnimationInstance;
	private GameObject ReplayFailAnimationInstance;

	/// <summary>
	/// Rolling window of the last 10 drag velocity samples, in reel heights per second, averaged
	/// when the drag ends.
	/// </summary>
	private List<float> DragVelocity = new List<float>();
	/// <summary>
	/// Snap-back tweens started when a drag is too slow to spin. Spin kills them so a new spin does
	/// not fight the tween.
	/// </summary>
	private List<Tweener> DragTweens = new List<Tweener>();
	/// <summary>
	/// Win and bonus prefabs spawned by InstantiatePrefabs. RemoveAddedPrefabs destroys them and
	/// SetPosition moves them with the machine.
	/// </summary>
	private List<GameObject> AddedPrefabs = new List<GameObject>();
	/// <summary>
	/// Payline trails and border objects. ClearLines fades or destroys them all.
	/// </summary>
	private List<GameObject> RenderedLines = new List<GameObject>();
	
    public const string SCREEN_POSITION_DEFAULT = "default";
    public const string SCREEN_POSITION_TOURNAMENT = "tournament";

	public event EventHandler OnSpin;
	public event EventHandler OnClearAnimations;
	public event EventHandler OnFlushMandatoryAnimations;
	public event EventHandler<BetChangedEventArgs> OnBetChanged;
	public event EventHandler<ReelTouchedEventArgs> OnReelTouched;
	public event EventHandler OnScreenTouched;
	public event EventHandler<SpinCompleteEventArgs> OnSpinComplete;
	public event EventHandler OnWaitComplete;
	public event EventHandler<FreeSpinEventArgs> OnFreeSpin;
	public event EventHandler OnBonusRound;
	public event EventHandler OnDouble;
	public event EventHandler OnCannotAffordSpin;
	public event EventHandler OnAnimationComplete;

	/// <summary>
	/// The as cast yields null when StateMachine is not a SlotsStateMachine. StopSpinning reads the
	/// last spin's final reel positions through this property.
	/// </summary>
	protected SlotsStateMachine SlotsStateMachine {
		get {
			return StateMachine as SlotsStateMachine;
		}
	}

	public ISlotMachine Machine {
		get;
		private set;
	}

	/// <summary>
	/// Setup order matters. The config and machine are built first, then the UI and state machine,
	/// then the reels, which need Config.ReelCount and Config.Layout.
	/// </summary>
	private void Start() {
		UI = (UILogic)GameObject.FindObjectOfType(typeof(UILogic));
		DefaultPosition = transform.localPosition;
		// The tournament offsets are fixed: 172 units right for phone layouts, and 230 right plus
		// 244 in z for the tablet end. SetPosition blends between the two.
		TournamentPosition = new Vector3(DefaultPosition.x + 172.0f, DefaultPosition.y, DefaultPosition.z);
		TabletTournamentPosition = new Vector3(DefaultPosition.x + 230.0f, DefaultPosition.y, DefaultPosition.z + 244.0f);
		DragModeEnabled = false;
		TimerQueue = new List<TimerEntry>();
		User = UserManager.Instance.User;
		
		//Get Data from User
		TextAsset slotXml;
		TextAsset slotXmlNew = null;

		// An economy value of 1 or 3 selects the "_b" asset variants for the config and results. A
		// machine-specific override experiment, when the user has it, replaces the global value.
		int econExperiment = UserManager.Instance.GetExperiment("E3");
		int useNewPhysicalMachines = UserManager.Instance.GetExperiment("PhysicalMachineBalance");

		if (UserManager.Instance.HasExperiment(MachineName + "EconOverride")) {
			econExperiment = UserManager.Instance.GetExperiment(MachineName + "EconOverride");
		}

		// Each asset is read from the latest downloaded bundle when a loader exists, and otherwise
		// from Resources.
		if (econExperiment == 1 || econExperiment == 3) {
			if (SlotLoader.LatestLoader != null) {
				slotXml = SlotLoader.LatestLoader.Bundle.LoadAsset (SlotConfigName + "_b") as TextAsset;
			} else {
				slotXml = Resources.Load(SlotConfigName + "_b") as TextAsset;
			}
		} else {
			if (SlotLoader.LatestLoader != null) {
				slotXml = SlotLoader.LatestLoader.Bundle.LoadAsset (SlotConfigName) as TextAsset;
			} else {
				slotXml = Resources.Load(SlotConfigName) as TextAsset;
			}
		}

		// Always attempt to load new physical machines
		string newName = SlotConfigName + "_new";
		Debug.Log("Attempting to load new machine balance from: " + newName);


		// The "_new" config is looked up in every case. It wins over the base config unless the
		// physical-machine experiment is 1 and a base asset was found, in which case it is
		// dropped.
		if (SlotLoader.LatestLoader != null) {
			slotXmlNew = SlotLoader.LatestLoader.Bundle.LoadAsset<TextAsset> (newName);
		} else {
			slotXmlNew = Resources.Load<TextAsset> (newName);
		}

		if (useNewPhysicalMachines == 1 && slotXml != null) {
			slotXmlNew = null;
		}

		if (slotXmlNew != null) {
			slotXml = slotXmlNew;
		}

		// A surviving "_new" asset builds a single-line config and machine. Otherwise the base
		// asset builds a classic SlotConfig, optionally backed by precomputed results.
		if (slotXmlNew != null) {
			using (MemoryStream stream = new MemoryStream(slotXml.bytes)) {
				SingleLineSlotConfig smConfig = new SingleLineSlotConfig(stream);
				this.Config = smConfig;
				// The loss experiment value selects both the loss and the anticipation variant. It
				// is set again in the branches below, so both variants end up on this value.
				int lossAmount = UserManager.Instance.GetExperiment("LossBalance2");
				smConfig.LossConfigVariants.SetVariant(lossAmount);
				smConfig.AnticipationVariant.SetVariant(lossAmount);
				smConfig.AllowDuplicateResultsForLosses = true;
				// Bet overrides apply only when the MachineBets experiment is 1 and the game
				// config holds a bet list for this machine's name.
				if (UserManager.Instance.GetExperiment("MachineBets") == 1 && Engine.GameConfig.Instance.MachineBets != null)
				{
					Engine.Config.MachineBet machineBet = Engine.GameConfig.Instance.MachineBets.FirstOrDefault(m => m.Name == Config.Name);
					if (machineBet != null && machineBet.Bets != null)
					{
						Config.OverrideBets(machineBet.Bets);
					}
				}
				
				// For machines with several variants, a Split experiment named "Machine" plus the
				// config name is created with MachineVariants values if the user lacks it. Its
				// value then picks the symbol, layout and payout variants. Machines with one
				// variant use variant 0.
				if (smConfig.MachineVariants > 1) {
					UserManager userManager = UserManager.Instance;
					string machineExperimentName = "Machine" + smConfig.Name;
					if (!userManager.HasExperiment(machineExperimentName)) {
						userManager.SetExperimentOverrides(new List<Experiment>() { new Experiment() { Name = machineExperimentName, Type = "Split", Value = smConfig.MachineVariants } });
					}
					int machineExperimentVariant = userManager.GetExperiment(machineExperimentName);
					smConfig.SymbolVariants.SetVariant(machineExperimentVariant);
					smConfig.LayoutVariants.SetVariant(machineExperimentVariant);
					smConfig.AnticipationVariant.SetVariant(lossAmount);
                    smConfig.PayoutConfigs.SetVariant(machineExperimentVariant);
                    smConfig.LossConfigVariants.SetVariant(lossAmount);
                    smConfig.PayoutVariants.SetVariant(machineExperimentVariant);
				}
				else {
					smConfig.SymbolVariants.SetVariant(0);
					smConfig.LayoutVariants.SetVariant(0);
					smConfig.AnticipationVariant.SetVariant(lossAmount);
					smConfig.PayoutConfigs.SetVariant(0);
					smConfig.LossConfigVariants.SetVariant(lossAmount);
					smConfig.PayoutVariants.SetVariant(0);
				}
				this.Machine = new SingleLineSlotMachine(smConfig);
			}
		} else {
			Debug.Log("Loaded!!!");
			using (Stream stream = new MemoryStream(slotXml.bytes)) {
				this.Config = new SlotConfig(stream);
			}

			// Machine XP is granted only in a full lobby. The machine's rarity comes from the
			// matching bundle's Lobby value and stays unset when no bundle has this config's name.
			Config.GrantMachineXP = User.LastBundleConfig.IsFullLobby();
			
			// If we're granting machine xp we need to set this up.
			if (Config.GrantMachineXP == true) {
				var bundle = User.LastBundleConfig.Bundles.FirstOrDefault(b => b.Name == Config.Name);
				if (bundle != null) {
					Config.MachineRarity = bundle.Lobby;
				}
			}
			
	        if (UserManager.Instance.GetExperiment("MachineBets") == 1 && Engine.GameConfig.Instance.MachineBets != null)
	        {
	            Engine.Config.MachineBet machineBet = Engine.GameConfig.Instance.MachineBets.FirstOrDefault(m => m.Name == Config.Name);
	            if (machineBet != null && machineBet.Bets != null)
	            {
	                Config.OverrideBets(machineBet.Bets);
	            }
	        }
			
			MachineResultCollection machineResults = null;
			
			//Check to see if this machine is managed
			if (Config.IsManaged()) {
				TextAsset slotResultXml;
				
				// Managed machines read a precomputed result collection from a "Results" or
				// "_bResults" asset. The same economy value that chose the config chooses this
				// asset.
				if (econExperiment == 1 || econExperiment == 3) {
					if (SlotLoader.LatestLoader != null) {
						slotResultXml = SlotLoader.LatestLoader.Bundle.LoadAsset(SlotConfigName + "_bResults") as TextAsset;
					} else {
						slotResultXml = Resources.Load(SlotConfigName + "_bResults") as TextAsset;
					}
				} else {
					if (SlotLoader.LatestLoader != null) {
						slotResultXml = SlotLoader.LatestLoader.Bundle.LoadAsset(SlotConfigName + "Results") as TextAsset;
					} else {
						slotResultXml = Resources.Load(SlotConfigName + "Results") as TextAsset;
					}
				}
				
				Stream resultStream = new MemoryStream(slotResultXml.bytes);
				
				machineResults = new MachineResultCollection();
				machineResults.ReadFromFile(resultStream);
			}
			
			// In the classic branch the anticipation variant follows the machine experiment,
			// whereas the single-line branch uses the loss experiment for it.
			if (Config.MachineVariants > 1) {
				UserManager userManager = UserManager.Instance;
				string machineExperimentName = "Machine" + Config.Name;
				
				if (!userManager.HasExperiment(machineExperimentName)) {
					userManager.SetExperimentOverrides(new List<Experiment>() { new Experiment() { Name = machineExperimentName, Type = "Split", Value = Config.MachineVariants } });
				}
				
				int machineExperimentVariant = userManager.GetExperiment(machineExperimentName);
				
				Config.SymbolVariants.SetVariant(machineExperimentVariant);
				Config.LayoutVariants.SetVariant(machineExperimentVariant);
				Config.AnticipationVariant.SetVariant(machineExperimentVariant);
				Config.PaylineVariants.SetVariant(machineExperimentVariant);
				Config.PayoutVariants.SetVariant(machineExperimentVariant);
			}
			else {
				Config.SymbolVariants.SetVariant(0);
				Config.LayoutVariants.SetVariant(0);
				Config.AnticipationVariant.SetVariant(0);
				Config.PaylineVariants.SetVariant(0);
				Config.PayoutVariants.SetVariant(0);
			}
			
			
			// machineResults stays null for unmanaged machines.
			this.Machine = new SlotMachine(Config, machineResults);
		}

		// The machine UI is initialised from the config before the state machine and reels exist.
		UI.InitMachineUI(Config);
		
		// The help dialog opens for the primary slot when the user has not viewed it for the
		// loaded machine and the load target is not high-roller.
		if (IsPrimarySlot) {
			this.GameLogic.CurrentPrimarySlotConfig = Config;

			LoadTarget loadTarget = (LoadTarget)GameObject.FindObjectOfType(typeof(LoadTarget));
			bool viewed = UserManager.Instance.User.HasViewedHelpForMachine(loadTarget.MachineName);

            if (!viewed && !loadTarget.IsHighRoller)
            {

				this.GameLogic.ShowHelpDialog ();
			}
		}
		
		// Auto-spin configs get the auto-spin state machine. Both kinds start in the idle state.
		if (Config.AutoSpin) {
			StateMachine = new AutoSpinSlotsStateMachine(Machine, User, this, this.GameLogic);
			StateMachine.TransitionTo(new IdleGameState());
		} else {
			StateMachine = new SlotsStateMachine(Machine, User, this, this.GameLogic);
			StateMachine.TransitionTo(new IdleGameState());
		}
		
		// BuildReels must run before the loop below, which configures Reels by index.
		BuildReels(Config.ReelCount);
		
		int[] startPositions = null;
		// ReelStartPositions is a comma-separated list with one index per reel, for example
		// "0,3,7" for three reels. A count mismatch and out-of-range indices are only logged.
		// Missing entries stay 0, out-of-range values are still assigned, and non-numeric text
		// throws in Convert.ToInt32.
		if (!string.IsNullOrEmpty(Config.ReelStartPositions)) {
			var positions = Config.ReelStartPositions.Split(',');
			if (positions.Length != Config.ReelCount) {
				Debug.LogError("ReelStartPositions set but not matching ReelCount!");
			}
			
			startPositions = new int[Config.ReelCount];
			
			for (int i = 0; i < Config.ReelCount && i < positions.Length; i++) {
				startPositions[i] = Convert.ToInt32(positions[i]);
				if (startPositions[i] < 0 || startPositions[i] >= Config.Layout[i].Count) {
					Debug.LogError("ReelStartPositions set but not a valid reel index: " + startPositions[i]);
				}
			}
		}
		
		for (int i = 0; i < Reels.Count; i++) {
			var reel = Reels[i];
			reel.VisibleSymbols = Config.VisibleSymbolsPerReel;
			reel.SymbolBG = Config.SymbolBG;
			reel.Symbols = Config.Layout[i];
			// Without configured positions each reel starts at a random index; Random.Range with
			// ints excludes the upper bound, so 0..Count-1.
			reel.ReelPosition = (startPositions != null) ? startPositions[i] : UnityEngine.Random.Range(0, reel.Symbols.Count);
			reel.SwapAnimationDoober = SwapAnimationDoober;
			reel.MachineName = MachineName;
		}
		
		// The dim overlay starts hidden, and win displays switch it on.
		RemoveBGDim();

		UpdateAchievementResources();

		// Display EXP (for exp machines)
		if (Config.GrantMachineXP == true) {
			UI.CurrentSlotMachineUI.MachineLevelUI.Rarity = Config.MachineRarity;
			UI.CurrentSlotMachineUI.UpdateMachineExp(GetMachineXP(), true);
		}
		
		// Progressive machines refresh their progressive UI every FixedUpdate.
		IsProgressive = GameLogic.IsMachineProgressive(MachineName);
		
		UI.CurrentSlotMachineUI.InitProgressives(MachineName);

        // With a tournament config and TournamentsV2 at 1, the machine snaps, without animation,
        // to the tournament or default position according to whether the tournament window is
        // open.
        if (GameConfig.Instance.HasTournamentConfigForMachine(MachineName) && UserManager.Instance.GetExperiment("TournamentsV2") == 1) {
			if (UI.TournamentWindow.IsOpen()) {
				this.SetPosition(SlotMachineView.SCREEN_POSITION_TOURNAMENT, false);
			}
			else {
				this.SetPosition(SlotMachineView.SCREEN_POSITION_DEFAULT, false);
			}
		}
		
		// With StopIndividualReels at 1, the bit for "TouchLayer" is cleared in the UI camera's
		// culling mask, so that layer is no longer drawn by it.
		if (UserManager.Instance.GetExperiment("StopIndividualReels") == 1) {
			UI.Camera.cullingMask &= ~(1 << LayerMask.NameToLayer("TouchLayer"));
		}
	}
	
	/// <summary>
	/// Timer entries whose deadline is strictly before Time.fixedTime are due. Entries that
	/// callbacks add during this pass stay in TimerQueue for a later frame.
	/// </summary>
	private void Update() {
		if (this.TimerQueue.Count > 0) {
			foreach (TimerEntry entry in this.TimerQueue) {
				if (entry.Time < Time.fixedTime) {
					_matchedTimerEntries.Add(entry);
				}
			}
			
			// Due entries that are no longer Valid are removed without their callback running.
			foreach (TimerEntry entry in _matchedTimerEntries) {
				if (entry.Valid) {
					entry.Callback();
				}
				
				TimerQueue.Remove(entry);
			}
			
			_matchedTimerEntries.Clear();
		}
		
		// Drag input runs only while drag mode is on, the config allows drag spins, and no modal
		// is open.
		if (DragModeEnabled && !Config.DisableDragSpin && this.GameLogic.UI.Modal == null) {
			UpdateDragInput();
		}
	}
	
	private void FixedUpdate() {
		if (this.IsProgressive) {
			UI.CurrentSlotMachineUI.UpdateProgressiveUI(this.MachineName);
		}
	}
	
	#region Dragging
	
	/// <summary>
	/// Turned off in Start. The snap-back tween's OnComplete turns it back on.
	/// </summary>
	public bool DragModeEnabled {
		get;
		set;
	}
	
	/// <summary>
	/// Drag state: the last world hit point on the reels, and the total reel movement since the
	/// drag began, which the snap-back undoes.
	/// </summary>
	private bool dragging = false;
	private Vector3 lastWorldTouch;
	private float dragDelta;
	
	/// <summary>
	/// Reads the first touch, and then the mouse when its button is held, to get started and
	/// position. ended follows the mouse-button release. A drag is a press on layer 8 followed by
	/// frame-by-frame reel rolling.
	/// </summary>
	private void UpdateDragInput() {
		bool ended = false;
		bool started = false;
		
		Vector2 position = new Vector2();
		if (Input.touches.Length > 0) {
			var touch = Input.touches[0];
			ended = (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled);
			started = (touch.phase == TouchPhase.Began);
			position = touch.position;
		}
		
		if (Input.GetMouseButton(0)) {
			started = Input.GetMouseButtonDown(0);
			position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		}
		
		ended = Input.GetMouseButtonUp(0);
		
		// A press starts a drag only if a ray from the tk2d camera hits a collider on layer 8.
		// Starting a drag clears any win animations.
		if (started) {
			Ray ray = tk2dCamera.Instance.GetComponent<Camera>().ScreenPointToRay(position);
			RaycastHit hit;
			if (!Physics.Raycast(ray, out hit, Mathf.Infinity)) {
				return;
			}
			
			if (hit.collider.gameObject.layer != 8) {
				return;
			}
		
			lastWorldTouch = hit.point;
			
			dragging = true;
			dragDelta = 0;
			this.RaiseClearAnimations();
		}
		
		// On release the average velocity is scaled to symbols per second. Example: samples
		// averaging 1.5 reel heights per second with 3 visible symbols give 4.5, which is above 4,
		// so the reels spin at that speed. Slower drags tween back.
		if (ended) {
			if (!dragging) {
				return;
			}
			
			dragging = false;
			
			float averageVelocity = 0;
			foreach (var velocity in DragVelocity) {
				averageVelocity += velocity;
			}
			
			// With no samples, the float division gives NaN. NaN fails the > 4 test, so the
			// snap-back path runs.
			averageVelocity /= DragVelocity.Count;
			averageVelocity *= Config.VisibleSymbolsPerReel;
		    
			if (averageVelocity > 4) {
				DragSpin(averageVelocity);
			}
			else {
				// Each reel tweens back by -dragDelta, relative to its position, over one second
				// with EaseOutBack. Drag mode stays off until the tweens complete.
				DragModeEnabled = false;
				DragTweens.Clear();
				
				for (int i = 0; i < Config.ReelCount; i++) {
					DragTweens.Add(HOTween.To(Reels[i], 1.0f, new TweenParms().Prop("ReelPosition", -dragDelta, true).Ease(EaseType.EaseOutBack).OnComplete(() => DragModeEnabled = true)));
				}
			}
		}
		
		if (dragging) {
			Ray ray = tk2dCamera.Instance.gameObject.GetComponent<Camera>().ScreenPointToRay(position);
			RaycastHit hit;
			if (!Physics.Raycast(ray, out hit, Mathf.Infinity)) {
				return;
			}
			
			// delta is the vertical world movement as a fraction of the reel area height, negated.
			// Example: a finger moving up 50 units over w = 300 gives +0.167. The velocity sample
			// has the opposite sign, so only downward flicks average above the spin threshold.
			float delta = -((this.lastWorldTouch - hit.point).y / this.ReelRect.w);
			DragVelocity.Add(((this.lastWorldTouch - hit.point).y / this.ReelRect.w) / Time.deltaTime);
			// Keeps only the 10 newest samples.
			if (DragVelocity.Count > 10) {
				DragVelocity.RemoveAt(0);
			}
		
			RollReel(delta);
			
			// The ray is cast again after rolling so that lastWorldTouch holds this frame's point.
			// The next frame then measures only new movement.
			ray = tk2dCamera.Instance.gameObject.GetComponent<Camera>().ScreenPointToRay(position);
			if (!Physics.Raycast(ray, out hit, Mathf.Infinity)) {
				return;
			}
			
			lastWorldTouch = hit.point;
		}
	}
	
	/// <summary>
	/// amount is in reel heights and is converted to symbol positions. Example: 0.167 with 3
	/// visible symbols moves every reel by 0.5 symbols. The sum goes into dragDelta for the
	/// snap-back.
	/// </summary>
	public void RollReel(float amount) {
		for (int i = 0; i < Config.ReelCount; i++) {
			this.Reels[i].ReelPosition += amount * Config.VisibleSymbolsPerReel;
		}
		
		this.dragDelta += (amount * Config.VisibleSymbolsPerReel);
	}
	
	#endregion
	
	/// <summary>
	/// Null reels are skipped. The loop runs over Config.ReelCount, so Reels must hold at least
	/// that many entries.
	/// </summary>
	public void SetReelSpinSpeed(float speed) {
		for (int i = 0; i < Config.ReelCount; i++) {
			var reel = Reels[i];
			
			if (reel != null) {
				reel.SpinSpeed = speed;
			}
		}
	}
	
	/// <summary>
	/// Stops the payline spray by the same string name it was started with, and kills any snap-back
	/// tweens. It then sets the configured speed and raises OnSpin.
	/// </summary>
	public void Spin() {
		StopCoroutine("PaylineSpray");
		
		foreach (var tween in DragTweens) {
			tween.Kill();
		}
		
		SetReelSpinSpeed(Config.SpinningSpeed);
		
		this.RaiseSpin();
	}
	
	/// <summary>
	/// A drag spin uses the release velocity, in symbols per second, as the spin speed in place of
	/// the configured speed.
	/// </summary>
	public void DragSpin(float velocity) {
		SetReelSpinSpeed(velocity);
		this.RaiseSpin();
	}


	//Called by ReelView for each spin
	public void SpinningStarted() {
		// With an active melting wild, the replay spin clip plays and the background is not sent
		// SpinStart.
		if (UserManager.Instance.User.BuffManager.HasActiveMeltingWild(Config.Name, Config.BetResource, false))
		{
			if (this.ReplaySpinAudio != null)
			{
				SlotsAudioManager.Instance.Play(this.ReplaySpinAudio, 1.0f, 0f, -1.0f);
			}
		}
		else
		{
			GameLogic.Background.SendMessage("SpinStart", SendMessageOptions.DontRequireReceiver);
		}
		
		//We need to cancel delayed end because it can cause the animation to immediately end if reels spin
		//too fast (say from mid-respin).
		CancelInvoke("DelayedSpinEnd");
	}
    
	//Called by ReelView when reel spin is complete
	//instant begins fade of current music. Fade duration
	//can be adjusted per machine, as well as whether you want to
	//include the last animations in the fade (SpinMusicInstantStop)
	public void SpinningComplete() {
		// A melting buff with turns left spawns the machine respin animation once. A melting buff
		// at zero turns destroys it and ends the scan, so later buffs are not looked at.
		List<Buff> buffs = UserManager.Instance.User.BuffManager.GetValidActiveBuffs(Config.Name, Config.BetResource);
		foreach (var buff in buffs) {
			if (buff is MeltingStickySymbolBuff) {
				MeltingStickySymbolBuff meltingBuff = buff as MeltingStickySymbolBuff;
				
				if (meltingBuff.TurnsRemaining > 0) {
					if (RespinMachineAnimation != null && _respinMachineAnimationInstance == null) {
						_respinMachineAnimationInstance = GameObject.Instantiate(RespinMachineAnimation) as GameObject;
						_respinMachineAnimationInstance.transform.parent = transform;
						_respinMachineAnimationInstance.transform.localPosition = Vector3.zero;
						SlotsAudioManager.Instance.Play(RespinMachineAudio, 1.0f, 0.0f, -1.0f);
					}
				}
				else if (meltingBuff.TurnsRemaining == 0) {					
					if (_respinMachineAnimationInstance) {
						GameObject.Destroy(_respinMachineAnimationInstance);
					}
					
					break;
				}
			}
		}
		
		// Each reel drops its own respin animations before the music end is signalled.
		foreach (var reel in Reels) {
			reel.DestroyRespinAnimations();
		}
		
		// While autospinning, the music end is sent only if the config asks for it. Otherwise it
		// is always sent.
		if (GameLogic.Autospinning) {
			if (Config.AutoSpinMusicStop) {
				DelayedSpinEnd();
			}
		} else {
			DelayedSpinEnd();
		}
	}
	
	/// <summary>
	/// Sends SpinEndInstant or SpinEnd to the background by message name. DontRequireReceiver keeps
	/// a background without the handler silent.
	/// </summary>
	public void DelayedSpinEnd() {
		if (Config.SpinMusicInstantStop) {
			GameLogic.Background.SendMessage("SpinEndInstant", SendMessageOptions.DontRequireReceiver);
		} else {
			GameLogic.Background.SendMessage("SpinEnd", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// True if any reel still reports spinning.
	/// </summary>
	public bool IsSpinning() {
		for (int i = 0; i < Reels.Count; i++) {
			var reel = Reels[i];
			
			if (reel.IsSpinning()) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Builds the per-cell effect grids, which are indexed [reel][row], along with per-reel and
	/// super-symbol highlights. Every object is parented under Content. Highlights and background
	/// effects start inactive.
	/// </summary>
	public void BuildEffects() {
		this._dooberSpawners = new List<List<DooberEmitter>>();
		this._symbolHighlights = new List<List<Highlight>>();
		this._reelHighlights = new List<Highlight>();
		this._superSymbolHighlights = new List<List<Highlight>>();
		this._bgEffects = new List<List<SymbolBGEffect>>();
		
		for (int i = 0; i < Config.ReelCount; i++) {
			List<DooberEmitter> reelEffects = new List<DooberEmitter>();
			List<Highlight> highlights = new List<Highlight>();
			List<SymbolBGEffect> bgEffects = new List<SymbolBGEffect>();
			
			for (int j = 0; j < Config.VisibleSymbolsPerReel; j++) {
				// Cell centres are computed in double and then cast. Example: ReelRect (-250, 150,
				// 500, 300) with 5 reels and 3 rows puts cell [0][0] at (-200, 100).
				var spawner = (GameObject)GameObject.Instantiate(DooberSpawnerPrefab, Vector3.zero, Quaternion.identity);
				
				spawner.transform.parent = Content.transform;
				spawner.transform.localPosition = new Vector3((float)(ReelRect.x + (i + 0.5) * ((double)ReelRect.z / Config.ReelCount)), (float)(ReelRect.y - (j + 0.5) * ((double)ReelRect.w / Config.VisibleSymbolsPerReel)), -0.5f);

				// v points from the spawner's world position toward the world origin. Adding 800
				// units of it to the local position pulls each emitter inward along that line.
				var v = (Vector3.zero - spawner.transform.position);
				v.Normalize();
				v *= 800.0f;

				spawner.transform.localPosition += v;
				
				spawner.transform.localRotation = Quaternion.identity;
				spawner.GetComponent<DooberEmitter>().Target = DooberTarget;
				reelEffects.Add(spawner.GetComponent<DooberEmitter>());
				
				// A highlight's origin is the cell's top-left corner and its height is negative,
				// so the box extends downward.
				highlights.Add(BuildHighlight(ReelRect.x + (i * (ReelRect.z / Config.ReelCount)), ReelRect.y - (j * (ReelRect.w / Config.VisibleSymbolsPerReel)), -0.12f, ReelRect.z / Config.ReelCount, -(ReelRect.w / Config.VisibleSymbolsPerReel)));
				
				SymbolBGEffect bgEffect = null;
				// Without a SymbolBGEffectPrefab a null is stored, which keeps the grid shape.
				// Every consumer checks for null.
				if (SymbolBGEffectPrefab != null) {
					bgEffect = (SymbolBGEffect)GameObject.Instantiate(SymbolBGEffectPrefab, Vector3.zero, Quaternion.identity);
					bgEffect.transform.parent = Content.transform;
					bgEffect.transform.localPosition = new Vector3((float)(ReelRect.x + (i + 0.5) * ((double)ReelRect.z / Config.ReelCount)), (float)(ReelRect.y - (j + 0.5) * ((double)ReelRect.w / Config.VisibleSymbolsPerReel)), -0.05f);
					bgEffect.gameObject.SetActive(false);
				}
				bgEffects.Add(bgEffect);
			}
		
			// One full-height highlight per reel, used by ShowReelHighlight.
			_reelHighlights.Add(BuildHighlight(ReelRect.x + (i * (ReelRect.z / Config.ReelCount)), ReelRect.y, -0.12f, ReelRect.z / Config.ReelCount, -ReelRect.w));
			
			// Lists are padded so that index Size - 1 exists. Each super symbol then adds a
			// highlight at this reel that is Size reels wide.
			if (Config.SuperSymbols != null) {
				foreach (var superSymbol in Config.SuperSymbols) {
					while (_superSymbolHighlights.Count < superSymbol.Size) {
						_superSymbolHighlights.Add(new List<Highlight>());
					}
					
					List<Highlight> superSymbolHighlights = _superSymbolHighlights[superSymbol.Size - 1];
					superSymbolHighlights.Add(BuildHighlight(ReelRect.x + (i * (ReelRect.z / Config.ReelCount)), ReelRect.y, -0.12f, superSymbol.Size * (ReelRect.z / Config.ReelCount), -ReelRect.w));
				}
			}
			
			_symbolHighlights.Add(highlights);
			_dooberSpawners.Add(reelEffects);
			_bgEffects.Add(bgEffects);
		}
	}
	
	/// <summary>
	/// Returns the Highlight component of an inactive instance. Origin and Box are in Content-local
	/// space.
	/// </summary>
	public Highlight BuildHighlight(float x, float y, float z, float width, float height) {
		var highlightObject = (GameObject)GameObject.Instantiate(HighlightEffect, Vector3.zero, Quaternion.identity);
		highlightObject.transform.parent = Content.transform;
		highlightObject.transform.localRotation = Quaternion.identity;
		
		var highlight = highlightObject.GetComponent<Highlight>();
		highlight.Origin = new Vector3(x, y, z);
		highlight.Box = new Vector2(width, height);
		
		highlightObject.SetActive(false);
		
		return highlight;
	}
	
	/// <summary>
	/// x is the reel and y is the visible row. BuildEffects must have run.
	/// </summary>
	public void ShowSymbolHighlight(int x, int y) {
		_symbolHighlights[x][y].gameObject.SetActive(true);
		_symbolHighlights[x][y].Play();
	}
	
	public void ShowReelHighlight(int reelNum) {
		_reelHighlights[reelNum].gameObject.SetActive(true);
		_reelHighlights[reelNum].Play();
	}
	
	/// <summary>
	/// size is 1-based, so a size-2 super symbol uses list 1.
	/// </summary>
	public void ShowSuperSymbolHighlight(int reelNum, int size) {
		_superSymbolHighlights[size - 1][reelNum].gameObject.SetActive(true);
		_superSymbolHighlights[size - 1][reelNum].Play();
	}
	
	/// <summary>
	/// Returns early before BuildEffects has created the grids. Otherwise it stops and hides every
	/// symbol, reel and super-symbol highlight.
	/// </summary>
	public void HideAllHighlights() {
		if (_symbolHighlights == null) {
			return;
		}
		
		foreach (var row in _symbolHighlights) {
			foreach (var highlight in row) {
				highlight.Stop();
				highlight.gameObject.SetActive(false);
			}
		}
		
		foreach (var highlight in _reelHighlights) {
			highlight.Stop();
			highlight.gameObject.SetActive(false);
		}
		
		foreach (var size in _superSymbolHighlights) {
			foreach (var highlight in size) {
				highlight.Stop();
				highlight.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Replaces the reel list with count new reel views placed side by side across ReelRect. The
	/// handlers turn each view's events into index-based events on this view.
	/// </summary>
	public void BuildReels(int count) {
		reels = new List<ReelView>();
		
		for (int i = 0; i < count; i++) {
			var reelObject = (GameObject)GameObject.Instantiate(GameLogic.ReelPrefab, Vector3.zero, Quaternion.identity);
			
			reelObject.transform.parent = Content.transform;
			// Reel i's left edge is at ReelRect.x + i * (z / count). Example: 100-unit reels put
			// reel 2 at x + 200.
			reelObject.transform.localPosition = new Vector3(ReelRect.x + (i * (ReelRect.z / count)), ReelRect.y, -0.1f);
			reelObject.transform.localRotation = Quaternion.identity;
			
			var reelView = reelObject.GetComponent<ReelView>();
			reelView.AvoidEdgeWilds = Config.AvoidEdgeWilds;
			reelView.ArtSet = GameLogic.ArtSet;
			reelView.OnSpinCompleted += reelView_OnSpinCompleted;
			reelView.OnReelTouched += reelView_OnReelTouched;
			reelView.Size = new Vector2(ReelRect.z / count, ReelRect.w);
			reelView.SyncHiddenPrefab = SyncHiddenPrefab;
			reelView.ReelIndex = i;
			reelView.SlotConfig = Config;
			reelView.DisableClipping = DisableClipping;
			
			reels.Add(reelView);
		}
	}
	
	/// <summary>
	/// Filled by BuildReels. Indices match reel numbers in masks and final positions.
	/// </summary>
	private List<ReelView> reels;
	public List<ReelView> Reels {
		get {
			return reels;
		}
	}
	
	/// <summary>
	/// Forwards the speed to each reel's own ChangeReelSpeeds, skipping null reels.
	/// </summary>
	public void ChangeReelSpeeds(float speed)
	{
		for (int i = 0; i < Config.ReelCount; i++)
		{
			var reel = Reels[i];
			
			if (reel != null)
			{
				reel.ChangeReelSpeeds(speed);
			}
		}
	}

	
	/// <summary>
	/// Each Raise method checks for subscribers, because invoking an event with no subscribers
	/// throws.
	/// </summary>
	public void RaiseSpin() {
		if (this.OnSpin != null) {
			OnSpin(this, EventArgs.Empty);
		}
	}
	
	public void RaiseClearAnimations() {
		if (this.OnClearAnimations != null) {
			OnClearAnimations(this, EventArgs.Empty);
		}
	}
	
	public void RaiseFlushMandatoryAnimations() {
		if (this.OnFlushMandatoryAnimations != null) {
			OnFlushMandatoryAnimations(this, EventArgs.Empty);
		}
	}
	
	public void RaiseBetChanged(float newBet) {
		if (this.OnBetChanged != null) {
			OnBetChanged(this, new BetChangedEventArgs() { BetValue = newBet });
		}
	}
	
	public void RaiseReelTouched(int reelIndex) {
		if (this.OnReelTouched != null) {
			OnReelTouched(this, new ReelTouchedEventArgs() { ReelIndex = reelIndex });
		}
	}

	public void RaiseScreenTouched() {
		if (this.OnScreenTouched != null) {
			OnScreenTouched(this, EventArgs.Empty);
		}
	}
	
	public void RaiseSpinComplete(int reelIndex) {
		if (this.OnSpinComplete != null) {
			OnSpinComplete(this, new SpinCompleteEventArgs() { ReelIndex = reelIndex });
		}
	}
	
	//get Player Level from User
	public double GetMachineXP() {
		// Returns 0 when the last bundle config has no bundle named after this machine. Otherwise
		// the game config computes the XP from the bundle and the user.
		var user = UserManager.Instance.User;

		// Find the bundle description
		var bundle = user.LastBundleConfig.Bundles.FirstOrDefault(b => b.Name == Config.Name);
		if (bundle == null) {
			return 0;
		}
		
		// Get xp for the bundle
		return GameConfig.GetMachineXP(bundle, user);
	}
	
    /// <summary>
    /// Both start methods play the same start clip. They differ only in the second StartSpin flag,
    /// which is true for normal spins and false for replays.
    /// </summary>
    public void StartSpinningAllReels() {
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/Reel_Start") as AudioClip, 1.0f, 0f, -1.0f);
		for (int reelIndex = 0; reelIndex < Reels.Count; reelIndex++) {
			Reels[reelIndex].StartSpin(1.0f, true);
		}
	}

	public void StartReplayAllReels() {
		SlotsAudioManager.Instance.Play(Resources.Load("Audio/Reel_Start") as AudioClip, 1.0f, 0f, -1.0f);
		for (int reelIndex = 0; reelIndex < Reels.Count; reelIndex++) {
			Reels[reelIndex].StartSpin(1.0f, false);
		}
	}

	
	/// <summary>
	/// Order matters. Lines, symbol animations, the dim overlay, highlights, the win text,
	/// background effects and added prefabs are all removed first. Cancellation prefabs are spawned
	/// after RemoveAddedPrefabs, so they survive this call.
	/// </summary>
	public void StopAnimations(bool cancellationAnimation = false) {
		ClearLines();
		
		StopAllSymbolAnimations();
		HideAllHighlights();
		
		if (PaylineWinDisplay != null) {
			PaylineWinDisplay.gameObject.SetActive(false);
		}
		
		CancelBGAnimations();
		
		RemoveAddedPrefabs();
		
		// Cancellation prefabs are placed at the payline win display's world position.
		if (cancellationAnimation) {
			InstantiatePrefabs(GameLogic.Background.AnimationCancelPrefabs, PaylineWinDisplay.transform.position);
		}
		
		if (Config.ClassicSlotsLayout) {
			UI.DestroyBoardWin();
		}
	}
	
	/// <summary>
	/// Null entries, for example prefabs already destroyed, are skipped. The list is always
	/// emptied.
	/// </summary>
	public void RemoveAddedPrefabs() {
		foreach (var prefab in AddedPrefabs) {
			if (prefab != null) {
				GameObject.Destroy(prefab);
			}
		}
		AddedPrefabs.Clear();
	}
	
	/// <summary>
	/// ORs contributor into target for the first length reels. Bounds are checked on contributor
	/// only, so target must have at least length reels. Example: a 3-of-a-kind payout lights only
	/// reels 0 to 2 of the payline.
	/// </summary>
	public void CombineMasks(MachineMask target, MachineMask contributor, int length) {
		for (int i = 0; i < length; i++) {
			for (int j = 0; j < target[i].Count; j++) {
				if (contributor.Count > i && contributor[i].Count > j && contributor[i][j] == true) {
					target[i][j] = true;
				}
			}
		}
	}

	/// <summary>
	/// The default count comes from the game config for the user's level and XP amount. Machine-XP
	/// machines instead scale linearly with the bet index.
	/// </summary>
	public int GetNumberOfDoobers(double expAmount, double betAmount) {
		int doobers = Engine.GameConfig.Instance.NumberOfXpDoobers(User.Level.LevelNum, expAmount);

		// Example: 10 bets at index 4 gives (25 * 0.4) + 5 = 15. An unmatched bet amount counts as
		// index 0, which gives 5, and the top index 9 gives 27.
		if (this.GameLogic.CurrentSlotMachine.Config.GrantMachineXP == true) {
			// Default to 5 -> 30 doobers
			int minDoobers = 5;
			int maxDoobers = 30;
			int numBets = this.GameLogic.CurrentSlotMachine.Config.Bets.Count;
			int betIndex = 0;

			// Find the bet index
			for(int i = 0; i < numBets; i++) {
				if (this.GameLogic.CurrentSlotMachine.Config.Bets[i].BetAmount == betAmount) {
					betIndex = i;
					break;
				}
			}

			// interpolate linearly between the start doober count and stop
			doobers = (int) (((float) maxDoobers-minDoobers) * ((float) betIndex / (float) numBets)) + minDoobers;
		}

		return doobers;
	}

	
	/// <summary>
	/// Shows one result animation. The first three checks run independently. Everything from
	/// WinningLineAnimation onward is an else-if chain on the runtime type, so the first matching
	/// type wins.
	/// </summary>
	public void DisplayAnimation(SlotAnimation anim) {
		// Replay animations are also all-winning-lines animations. They are kept out here and
		// handled at the end of the chain by the Replay coroutine.
		if (anim is AllWinningLinesAnimations && !(anim is ReplaySpinAnimation)) {
			ShowWinAnimation(anim as AllWinningLinesAnimations);
			
			if (!(StateMachine is AutoSpinSlotsStateMachine)) {
				GameLogic.UI.CurrentSlotMachineUI.UpdateCredits(User.Credits, false, true);
			}
		}

		if (anim is DoubleExpBannerAnimation) {
			GameLogic.UI.ShowBoardBigWin(anim.Duration, BigWinType.DoubleExp, null);
		}
		
		if (anim is WinningLineAnimation) {
			WinningLine line = (anim as WinningLineAnimation).Line;
			
			// With borders, the payline mask is cut to the payout's length. Borders are drawn with
			// the win amount and the symbols are focused along the line.
			if (DisplayBordersOnWin) {
				MachineMask mask = new MachineMask();
				for (int i = 0; i < Config.ReelCount; i++) {
					mask.Add(new ReelMask());
				}
				foreach (ReelMask reel in mask) {
					for (int i = 0; i < Config.VisibleSymbolsPerReel; i++) {
						reel.Add(false);
					}
				}
				
				CombineMasks(mask, line.Payline.Mask, line.Payout.Count);
				
				DisplayBorders(line, mask, true);
				FocusSymbols(line, FocusLevel.Animation);
			}
			else {
				// Without borders, a cell is lit when its symbol's name matches any symbol the
				// payout matches, or when the symbol's type is "Wild".
				MachineMask mask = new MachineMask();
				for (int i = 0; i < Config.ReelCount; i++) {
					mask.Add(new ReelMask());
				}
				foreach (ReelMask reel in mask) {
					for (int i = 0; i < Config.VisibleSymbolsPerReel; i++) {
						reel.Add(false);
					}
				}
				
				var symbols = line.Payout.GetMatchingSymbols();
				var lineSymbols = line.Symbols;
				foreach (var symbol in lineSymbols) {
					foreach (var candidate in symbols) {
						if (candidate.Name == symbol.Symbol.Name || symbol.Symbol.Type == "Wild") {
							mask[Convert.ToInt32(symbol.x)][Convert.ToInt32(symbol.y)] = true;
						}
					}
				}
				
				DisplayBorders(line, mask, true);
				FocusSymbols(mask, FocusLevel.Animation);
			}
			
			// The dim overlay is switched on behind every line and scatter win.
			ApplyBGDim();
		}
		else if (anim is WinningScatterAnimation) {
			WinningScatter scatter = (anim as WinningScatterAnimation).Scatter;
			
			FocusSymbols(scatter, FocusLevel.Bright);
			
			ApplyBGDim();
		}	
		else if (anim is ShowFreeSpinSummaryDialogAnimation) {
			ShowFreeSpinSummaryDialogAnimation showDialogAnimation = (anim as ShowFreeSpinSummaryDialogAnimation);
			
			GameLogic.DisplayFreeSpinDialog(showDialogAnimation.TotalWinnings);
		}
		else if (anim is BonusFragmentGrantExpAnimation) {
			// Progression doobers fly from the progress meter's emitter to this view's doober
			// target. The count comes from GetNumberOfDoobers.
			if (GameLogic.InMachineProgressionEnabled && GameLogic.ProgressMeter.DooberEmitter != null) {
				BonusFragmentGrantExpAnimation bonusFragmentGrant = (anim as BonusFragmentGrantExpAnimation);
				
				GameLogic.ProgressMeter.DooberEmitter.Target = DooberTarget;

				int numDoobers = GetNumberOfDoobers(bonusFragmentGrant.Count, bonusFragmentGrant.FromBetAmount);

				GameLogic.ProgressMeter.DooberEmitter.Emit(numDoobers, 0.1f, Rect.MinMaxRect(-40, 40, 40, -40));

				if (bonusFragmentGrant.TriggerExpBar) {
					// Jump exp bar forward
					GameLogic.UI.CurrentSlotMachineUI.UpdateExp(User.Exp, false, 1.0f);
					if (Config.GrantMachineXP == true) {
						GameLogic.UI.CurrentSlotMachineUI.UpdateMachineExp(this.GetMachineXP(), false);
					}

					// And play the exp particle sound
					SlotsAudioManager.Instance.PlaySound("Diamonds_Appear", MachineName, 0.4f, 0.0f);
				}
			}
		}
		else if (anim is ExpGrantAnimation) { 
			ExpGrantAnimation expAnimation = (anim as ExpGrantAnimation);
			int numDoobers = GetNumberOfDoobers(expAnimation.Count, expAnimation.FromBetAmount);
			// The emitter is picked by the granted item's cell, x being the reel and y the row.
			// The symbol there flashes its flair.
			_dooberSpawners[Convert.ToInt32(expAnimation.Item.Pos.x)][Convert.ToInt32(expAnimation.Item.Pos.y)].Emit(numDoobers, 0.1f, Rect.MinMaxRect(-40, 40, 40, -40));
			Reels[Convert.ToInt32(expAnimation.Item.Pos.x)].GetSymbolAtRelative(Convert.ToInt32(expAnimation.Item.Pos.y)).ShowFlair();
			
			if (expAnimation.TriggerExpBar) {
				// Update the exp bar
				GameLogic.UI.CurrentSlotMachineUI.UpdateExp(User.Exp, false, 1.0f);
				
				if (Config.GrantMachineXP == true) {
					GameLogic.UI.CurrentSlotMachineUI.UpdateMachineExp(this.GetMachineXP(), false);
				}
				
				// And play the exp particle sound
				SlotsAudioManager.Instance.PlaySound("Diamonds_Appear", MachineName, 0.4f, 0.0f);
			}
		}
		else if (anim is ShowMachineLevelUpDialogAnimation) {
			// DailyBonusCreditReward is indexed with Rarity - 1, so rarity is 1-based here.
			ShowMachineLevelUpDialogAnimation machineLevelUpAnimation = (anim as ShowMachineLevelUpDialogAnimation);

			// Flash up the text
			this.GameLogic.UI.ShowTopToaster(new ToasterConfig() {
				Title = "Machine Level Up!",
				Description = "Daily bonus reward is now " + machineLevelUpAnimation.LevelUp.Level.DailyBonusCreditReward[machineLevelUpAnimation.Rarity-1],
				Image = "ui_machine_level",
				Duration = TimeSpan.FromSeconds(3.0),
			});
		}
		else if (anim is ShowMachineLevelUpDooberAnimation) {
			// Grant doobers for fresh credits
			if (GameLogic.UI.CurrentSlotMachineUI.MachineCreditEmitter != null) {
				GameLogic.UI.CurrentSlotMachineUI.MachineCreditEmitter.Emit(15, 0.6f, Rect.MinMaxRect(-20, 200, 20, 100));
			}

			// The fly-up text shows the granted credits 50 units right of the credit emitter.
			// About one second later the credit counter is updated through Invoke, which looks the
			// method up by its name, "UpdateCredits".
			if (GameLogic.UI.FlyupTextPrefab != null) {
				var flyUpTextPos = GameLogic.UI.CurrentSlotMachineUI.MachineCreditEmitter.transform.position + new Vector3(50, 0, -20);
				var flyUpText = Instantiate(GameLogic.UI.FlyupTextPrefab, flyUpTextPos, Quaternion.identity) as FlyupText;
				flyUpText.Fire((anim as ShowMachineLevelUpDooberAnimation).LevelUp.GrantedCredits.ToString(), flyUpTextPos + new Vector3(0, 50));
			}

			// Wait a second then increment credits
			Invoke("UpdateCredits", 1.0f);
		}
		else if (anim is ShowLevelUpDialogAnimation) {
			//Stop all machine animations
			StopAnimations(false);
			// Level-ups always stop autospin.
			GameLogic.Autospinning = false;
	
			//Show level up dialog
			if (Config.GrantMachineXP) {
			// Machine-XP machines show a toaster. The wheel spin reward is read at index level - 1
			// and stays 0 when that index is past the payout list.
			int allSpinRewards = 0;
			int levelNumber = User.Level.LevelNum - 1;
			
				if (levelNumber < GameConfig.Instance.WheelRewardPayouts.Count) {
					Engine.Config.WheelRewardPayout wheelPayOut = GameConfig.Instance.WheelRewardPayouts[levelNumber];
					allSpinRewards = (int)wheelPayOut.LevelUpSpinReward;
				}
			string spinString = "spin"; 
				if (allSpinRewards > 1) {
					spinString = "spins";
				}
				
				this.GameLogic.UI.ShowTopToaster(new ToasterConfig() {
					Title = "Level Up!",
					Description = string.Format("You've earned {0} {1} on the wheel!", allSpinRewards, spinString),
					Image = "xp_diamond",
					Duration = TimeSpan.FromSeconds(3.0),
				});
				// The toaster does not block, so completion is raised at once. The dialog branch
				// leaves completion to the dialog.
				RaiseAnimationComplete();
			} else {
				GameLogic.UI.ShowLevelUpDialog((anim as ShowLevelUpDialogAnimation).Level, 
				                               (anim as ShowLevelUpDialogAnimation).HasNewBet,
				                               (anim as ShowLevelUpDialogAnimation).NewBet);
			}
		} 
		else if (anim is ShowSaleDialogAnimation) {
			// Completion waits for the sale dialog to close, or is raised at once when no dialog
			// is shown.
			StopAnimations();
			
			SaleDialog dialog = GameLogic.UI.ShowSaleDialog();
			if (dialog != null) {
				dialog.OnClosed += () => { 
					RaiseAnimationComplete();
				};
			}
			else {
				RaiseAnimationComplete();
			}
		}
		else if (anim is ShowHighRollerUnlockAnimation) {
			StopAnimations();
			
			var unlockInfo = (anim as ShowHighRollerUnlockAnimation).Config;
			var dialog = GameLogic.UI.ShowHighRollerUnlockDialog(unlockInfo);
			GameLogic.Autospinning = false;
			// Completion is raised when the high-roller dialog closes.
			dialog.OnClose += () => {
				RaiseAnimationComplete();
			};
		}
		else if (anim is ShowAchievementCompletedAnimation) {
			StopAnimations();
			
			// RaiseAnimationComplete is passed as the dialog's completion callback.
			GameLogic.ShowAchievementInfoDialog((anim as ShowAchievementCompletedAnimation).Achievement, RaiseAnimationComplete);
			GameLogic.Autospinning = false;
			
			GameLogic.TriggerEffect(TriggerPoint.AchievementComplete);
			GameLogic.UI.CurrentSlotMachineUI.UpdateCredits(User.Credits, false, false);
		}
		else if (anim is ShowAchievementTierCompletedAnimation) {
			StopAnimations();
			
			var groupReward = (anim as ShowAchievementTierCompletedAnimation).AchievementReward;
			var dialog = GameLogic.UI.ShowGenericTextDialog(groupReward.RewardText, null, null, true, true, false);
			dialog.OnClose += () => {
				RaiseAnimationComplete();
			};
		}
		else if (anim is BonusSymbolTriggeredAnimation) {
			InstantiatePrefabs(GameLogic.Background.BonusWinPrefabs);
			
			BonusAnimateSymbols((anim as BonusSymbolTriggeredAnimation).Symbol);
			
			ApplyBGDim();
		}
		else if (anim is BonusFragmentGrantedAnimation) {
			if (GameLogic.InMachineProgressionEnabled) {
				GameLogic.ProgressMeter.IncrementIndicator();
			}
		}
		else if (anim is BonusFragmentTradeAnimation) {
			if (GameLogic.InMachineProgressionEnabled) {
				GameLogic.ProgressMeter.Complete();
			}
		}
		else if (anim is BonusFragmentResetAnimation) {
			if (GameLogic.InMachineProgressionEnabled) {
				GameLogic.ProgressMeter.Reset();
			}
		}
		else if (anim is ApplyStickySymbolsAnimation) {
			var applyAnimation = (anim as ApplyStickySymbolsAnimation);
			// Newly applied stickies are end-of-spin and dimmable.
			UpdateStickySymbols(applyAnimation.Stickies, true, true);
		}
		else if (anim is UpdateStickySymbolsAnimation) {
			// If any reel already holds a sticky symbol, the update runs with its animation shown
			// and not at end of spin. Otherwise it is a plain update.
			var endOfSpin = false;
			for (var i = 0; i < Config.ReelCount; ++i)
			{
				if (reels[i].HasStickySymbol()){
					endOfSpin = true;
				}
			}
			if (endOfSpin){
				var updateAnimation = (anim as UpdateStickySymbolsAnimation);
				UpdateStickySymbols(updateAnimation.Stickies, false, false, true);
			}else{
				var updateAnimation = (anim as UpdateStickySymbolsAnimation);
				UpdateStickySymbols(updateAnimation.Stickies, false);
			}
		}
		else if (anim is LockStickySymbolsAnimation) {
			var lockAnimation = (anim as LockStickySymbolsAnimation);
			UpdateStickySymbols(lockAnimation.Stickies, true);
		}
		else if (anim is SwapSymbolAnimation) {
			var swapAnimation = (anim as SwapSymbolAnimation);
			
			// Swaps are staggered 0.2 s apart in target order, and the swap sound plays once.
			for (var i = 0; i < swapAnimation.Targets.Count; ++i) {
				PlaySwapAnimation(swapAnimation.Targets[i].x, swapAnimation.Targets[i].y,
				         swapAnimation.Targets[i].Symbol, "Lotus", 
				         i * .2f);
			}
			
			if (swapAnimation.Targets.Count > 0) {
				SlotsAudioManager.Instance.PlaySound("SwapSound", MachineName, 1.0f, 0f);
			}
		}
		else if (anim is WaitForBlockingDialog) {
			GameLogic.WaitForBlockingDialog();
		}
		else if (anim is ShiftReelsAnimation) {
			ShiftReelsAnimation shiftAnimation = (anim as ShiftReelsAnimation);
			
			// Symbol animations stop before reels shift. That call also removes the dim overlay.
			StopAllSymbolAnimations();
			
			List<int> shifts = (anim as ShiftReelsAnimation).Shifts;
			// Finds the reel with the largest absolute shift. The strict > keeps the first one on
			// ties.
			int max = 0;
			int maxIndex = -1;
			for (int i = 0; i < shifts.Count; i++) {
				if (Math.Abs(shifts[i]) > max) {
					maxIndex = i;
					max = Math.Abs(shifts[i]);
				}
			}
			
			float delayMax = 0.0f;
			int delayCount = 0;
			
			for (int i = 0; i < shifts.Count; i++) {
				if (shifts[i] != 0) {
					// The flag is true for the largest-shift reel and for every reel after a
					// delayed one. Example: shifts [0, 2, -3, 1] with delays give reel 1 (false, 0
					// s), reel 2 (true, 0.4 s) and reel 3 (true, 0.8 s).
					Reels[i].Shift(shifts[i], (i == maxIndex || delayCount > 0), delayMax, delayCount);
					var bgs = _bgEffects[i];
					foreach (var bgEffect in bgs) {
						if (bgEffect != null) {
							bgEffect.Display(Math.Abs(shifts[i]), shifts[i] > 0, GameLogic.Background.ShiftingBGAnimation, delayMax);
						}
					}
					
					// With DelayedShifts, each nonzero shift pushes the next one back 0.4 s.
					if (shiftAnimation.DelayedShifts == true) {
						delayMax += 0.4f;
						delayCount++;
					}
				}
			}
			
		}
		else if (anim is NoShiftReelsAnimation) {
		}
		else if (anim is ShowPostWinAd) {
			AdManager.Instance.TriggerAdHook("after_bonus_win_resolution", true);
		
		}
		else if (anim is ResouceGrantAnimation) {
			var resourceAnimation = (anim as ResouceGrantAnimation);
			// A resource doober starts at the granting cell's emitter and flies to the doober
			// target. When it dies, the achievement resource display refreshes.
			var doobers = Instantiate(ResourceGrantDoober, _dooberSpawners[resourceAnimation.ReelIndex][resourceAnimation.ReelPos].transform.position, Quaternion.identity) as Doober;
			 
			doobers.GetComponent<tk2dSprite>().SetSprite(resourceAnimation.Resource.Name);
			doobers.UseTarget(DooberTarget, default(Rect));
			doobers.transform.localScale = Vector3.one;
			doobers.OnDie += UpdateAchievementResources;
			
			GameObject attachedEffect = null;
			// The extra effect is the first prefab whose name contains the resource's name. If
			// none matches, no effect is spawned.
			foreach (var effect in ResourceGrantEffects) {
				if (effect.name.Contains(resourceAnimation.Resource.Name)) {
					attachedEffect = effect;
					break;
				}
			}
			
			if (attachedEffect != null) {
				GameObject.Instantiate(attachedEffect, _dooberSpawners[resourceAnimation.ReelIndex][resourceAnimation.ReelPos].transform.position, Quaternion.identity);
			}

			// Every reel clears its pending resource-grant symbols after a grant is shown.
			foreach (var reel in Reels) {
				reel.ClearResourceGrantSymbols();
			}
		}
		else if (anim is ReplaySpinAnimation) {
			// The replay coroutine runs on the UnityRunner instance, not on this component.
			UnityRunner.Instance.StartCoroutine(this.Replay(anim as ReplaySpinAnimation));
		}
	}
	
	/// <summary>
	/// Combines every winning line and scatter into one mask, shows borders or trails, flashes the
	/// matching symbols, spawns the win-tier prefabs, and shows the win amount, big-win banner and
	/// win sound. updateWinnings is false for replays, which set the counter themselves.
	/// </summary>
	public void ShowWinAnimation(AllWinningLinesAnimations anim, bool updateWinnings = true) {
		MachineMask combinedMask = new MachineMask();
		for (int i = 0; i < Config.ReelCount; i++) {
			combinedMask.Add(new ReelMask());
		}
		foreach (ReelMask reel in combinedMask) {
			for (int i = 0; i < Config.VisibleSymbolsPerReel; i++) {
				reel.Add(false);
			}
		}
		
		foreach (WinningLine line in anim.Lines) {
			// Single-line machines and unordered payouts mark cells by symbol match, wild
			// included. Ordered lines mark cells by payline position.
			if (Machine is SingleLineSlotMachine || line.Payout is UnorderedLinePayout) {
				var symbols = line.Payout.GetMatchingSymbols();
				var lineSymbols = line.Symbols;
				foreach (var symbol in lineSymbols) {
					foreach (var candidate in symbols) {
						if (candidate.Name == symbol.Symbol.Name || symbol.Symbol.Type == "Wild") {
							combinedMask[Convert.ToInt32(symbol.x)][Convert.ToInt32(symbol.y)] = true;
						}
					}
				}
			}
			else {
				// With borders off, each ordered line also draws a trail that lasts for the
				// animation's duration.
				CombineMasks(combinedMask, line.Payline.Mask, line.Payout.Count);
				
				if (!DisplayBordersOnWin) {
					DisplayTrail(line, false, 1, anim.Duration);
				}
			}
		}
		
		// One combined border pass runs after all lines are merged. Scatters are added to the mask
		// afterwards, so they are flashed but not boxed.
		if (DisplayBordersOnWin) {
			DisplayBorders(null, combinedMask);
		}
		
		foreach (WinningScatter scatter in anim.Scatters) {
			foreach (Point2 symbol in scatter.Matches) {
				combinedMask[Convert.ToInt32(symbol.x)][Convert.ToInt32(symbol.y)] = true;
			}
		}
		
		FocusSymbols(combinedMask, FocusLevel.FlashAnimation);
		
		// The big-win tier chooses which background prefab set is spawned and tracked for removal.
		switch (anim.BigWin) {
		case BigWinType.Not:
            InstantiatePrefabs(GameLogic.Background.StandardWinPrefabs);
            
            break;
        case BigWinType.BigWin:
            InstantiatePrefabs(GameLogic.Background.BigWinPrefabs);
            
            break;
        case BigWinType.MegaWin:
            InstantiatePrefabs(GameLogic.Background.MegaWinPrefabs);
			
			break;
        case BigWinType.EpicWin:
            InstantiatePrefabs(GameLogic.Background.EpicWinPrefabs);
			
            break;
        case BigWinType.FiveOfAKind:
            InstantiatePrefabs(GameLogic.Background.FiveOfAKindWinPrefabs);
			
            break;
        }
		
		if (anim.BigWin != BigWinType.Not) {	
			// The classic UI updates its own win counter only when updateWinnings is set. Other
			// UIs show a board win, with its extra flags set only for big wins.
			if (GameLogic.UI.CurrentSlotMachineUI.GetType() == "Classic") {
				if (updateWinnings) {
					GameLogic.UI.CurrentSlotMachineUI.UpdateWin(anim.Reward, anim.Deltas, false);
				}
			}
			else {
				GameLogic.UI.ShowBoardWin(anim.Reward, anim.Duration, anim.Deltas, true, true);
			}
			
			
            // A big win with a configured background animation plays it through the banner's
            // callback. Otherwise the banner shows with no callback.
            if (string.IsNullOrEmpty(GameLogic.Background.BigWinBGAnimation)) {
                GameLogic.UI.ShowBoardBigWin(anim.Duration, anim.BigWin, null);
            }
            else {
                GameLogic.UI.ShowBoardBigWin(anim.Duration, anim.BigWin,
                        () => PlayBGAnimation(1.2f, GameLogic.Background.BigWinBGAnimation));
            }
		}
		else {
			if (GameLogic.UI.CurrentSlotMachineUI.GetType() == "Classic") {
				if (updateWinnings) {
					GameLogic.UI.CurrentSlotMachineUI.UpdateWin(anim.Reward, anim.Deltas, false);
				}
			}
			else {
				GameLogic.UI.ShowBoardWin(anim.Reward, anim.Duration, anim.Deltas, false, false);
			}
            PlayBGAnimation(1.2f, GameLogic.Background.WinBGAnimation);
		}
		
		// The win sound's handle is passed to DuckBGAudio.
		if(!string.IsNullOrEmpty(anim.WinSound))
		{
			GameLogic.DuckBGAudio(SlotsAudioManager.Instance.PlaySound(anim.WinSound, MachineName, 1.0f, 0f));
		}

		ApplyBGDim();
	}
	
	/// <summary>
	/// Timeline: first win for 2 s, shake for 1.25 s, then per replay 1 s of spin, a reverse-order
	/// stop over 1 s, 0.25 s, a win for 2 s and another shake. After that comes a 2 s fail
	/// animation and 0.1 s. With 2 replays the total is 3.25 + 11 + 2.1 = 16.35 s.
	/// </summary>
	public System.Collections.IEnumerator Replay(ReplaySpinAnimation replayAnim) {
		ShowWinAnimation(replayAnim, false);

		// The total credit win is split evenly over the first showing and each replay. Example:
		// 300 credits with 2 replays shows 100 three times.
		double creditsWon = replayAnim.SpinData.AllWinnings().SumResource("Credits");
		int replays = replayAnim.Replays;
		GameLogic.UI.CurrentSlotMachineUI.UpdateWin(creditsWon/(replays+1), true, false);

		float pauseDuration = 0f;

		yield return new WaitForSeconds(2.0f);
		StopAnimations ();

		ReplayShake();
		StartReplayShakeAnimation();
		yield return new WaitForSeconds(1.25f + pauseDuration);
		
		// Every replay lands on the same final positions and shows the same win animation.
		for (int replaysComplete = 0; replaysComplete < replays; replaysComplete ++)
		{
			StopReplayShakeAnimation();
			StartReplayAllReels();
			StartReplaySpinAnimation();
			yield return new WaitForSeconds(1.0f);
			
			for (int reelIndex = 0; reelIndex < Config.ReelCount; reelIndex ++ )
			{
				yield return new WaitForSeconds(1.0f/Config.ReelCount);
				
				// Reels stop right to left, one every 1/ReelCount seconds. Example: with 5 reels
				// the spacing is 0.2 s.
				int reverseReelIndex = Config.ReelCount - reelIndex - 1;
				ReelView reel = Reels [reverseReelIndex];
				
				reel.CompleteSpinAt(replayAnim.SpinData.Result.FinalPositions[reverseReelIndex], false);
			}
			
			yield return new WaitForSeconds (0.25f);
			GameLogic.UI.CurrentSlotMachineUI.UpdateWin(creditsWon/(replays+1), true, false);
			
			//Replay Wins occur as a normal display animation
			StopReplaySpinAnimation();
			ShowWinAnimation(replayAnim, false);
			yield return new WaitForSeconds(2.0f);
			
			//Clear Screen
			StopAnimations();

			ReplayShake();
			StartReplayShakeAnimation();
			yield return new WaitForSeconds(1.25f + pauseDuration);
		}
		
		// After the last replay the shake ends and the fail animation plays. Credits are refreshed
		// before the win sound.
		StopReplayShakeAnimation();
		StartReplayFailAnimation();
		
		
		yield return new WaitForSeconds(2.0f);

		StopReplayFailAnimation();

		yield return new WaitForSeconds (0.1f);
		
		UpdateCredits ();

		if(!string.IsNullOrEmpty(replayAnim.WinSound))
		{
			GameLogic.DuckBGAudio(SlotsAudioManager.Instance.PlaySound(replayAnim.WinSound, MachineName, 1.0f, 0f));
		}
	}

	/// <summary>
	/// The shake prefab is optional and is centred under Content. Its clip plays whether or not a
	/// prefab is set.
	/// </summary>
	public void StartReplayShakeAnimation()
	{
		if(ReplayShakeAnimation)
		{
			ReplayShakeAnimationInstance = Instantiate (ReplayShakeAnimation) as GameObject;
			ReplayShakeAnimationInstance.transform.parent = Content.transform;
			
			ReplayShakeAnimationInstance.transform.localPosition = Vector3.zero;
		}
		
		SlotsAudioManager.Instance.Play(ReplayShakeAudio, 1.0f, 0f, -1.0f);
	}

	/// <summary>
	/// The field keeps a reference to the destroyed instance. Unity's bool conversion is false for
	/// destroyed objects, so a second call skips the Destroy.
	/// </summary>
	public void StopReplayShakeAnimation()
	{
		if(ReplayShakeAnimationInstance)
		{
			Destroy(ReplayShakeAnimationInstance);
		}
	}

	public void StartReplaySpinAnimation()
	{
		if(ReplaySpinAnimation)
		{
			ReplaySpinAnimationInstance = Instantiate (ReplaySpinAnimation) as GameObject;
			ReplaySpinAnimationInstance.transform.parent = Content.transform;
			
			ReplaySpinAnimationInstance.transform.localPosition = Vector3.zero;
		}
		
		SlotsAudioManager.Instance.Play(ReplaySpinAudio, 1.0f, 0f, -1.0f);
	}

	public void StopReplaySpinAnimation()
	{
		if(ReplaySpinAnimationInstance)
		{
			Destroy(ReplaySpinAnimationInstance);
		}
	}

	public void StartReplayFailAnimation()
	{

		if(ReplayFailAnimation)
		{
			ReplayFailAnimationInstance = Instantiate (ReplayFailAnimation) as GameObject;
			ReplayFailAnimationInstance.transform.parent = Content.transform;
			
			ReplayFailAnimationInstance.transform.localPosition = Vector3.zero;
		}
		
		SlotsAudioManager.Instance.Play(ReplayFailAudio, 1.0f, 0f, -1.0f);
	}

	public void StopReplayFailAnimation()
	{
		if(ReplayFailAnimationInstance)
		{
			Destroy (ReplayFailAnimationInstance);
		}
	}
	
	/// <summary>
	/// Odd reels shake in the +1 direction and even reels in -1, each for 1.25 s, matching the
	/// shake animation's wait.
	/// </summary>
	public void ReplayShake()
	{
		for (int reelIndex = 0; reelIndex < Reels.Count; reelIndex ++ )
		{
			if (reelIndex % 2 == 1) {
				Reels[reelIndex].ShakeReel(1.25f, 1);
			}else{
				Reels[reelIndex].ShakeReel(1.25f, -1);
			}
		}
	}
	
	/// <summary>
	/// Also run about one second after a machine level-up doober, through Invoke.
	/// </summary>
	private void UpdateCredits() 
	{
		GameLogic.UI.CurrentSlotMachineUI.UpdateCredits(User.Credits, false, true);
	}
	
	/// <summary>
	/// Finds the UILogic by search rather than through the UI field. It also runs from a resource
	/// doober's OnDie handler.
	/// </summary>
	private void UpdateAchievementResources()
	{
		UILogic uiLogic = (UILogic)GameObject.FindObjectOfType(typeof(UILogic));
		uiLogic.CurrentSlotMachineUI.UpdateAchievementResources(User);
	}
	
	/// <summary>
	/// Each instance goes under Content at local zero. A given world position then overrides that.
	/// Every instance is tracked in AddedPrefabs.
	/// </summary>
	private void InstantiatePrefabs(GameObject[] prefabs, Vector3? pos = null) {
		foreach (var prefab in prefabs) {
			var instance = GameObject.Instantiate(prefab) as GameObject;
			instance.transform.parent = Content.transform;
			
			instance.transform.localPosition = Vector3.zero;
			
            if (pos != null)
            {
                instance.transform.position = pos.Value;
            }
			
			AddedPrefabs.Add(instance);
		}
	}
	
	/// <summary>
	/// Does nothing before BuildEffects or for a null or empty name. Otherwise every non-null cell
	/// effect displays the animation with a fixed 1.2 value and no delay.
	/// </summary>
	private void PlayBGAnimation(float length, string animation) {
		if (_bgEffects == null) {
			return;
		}
		
		if (!String.IsNullOrEmpty(animation)) {
			foreach (var row in _bgEffects) {
				foreach (var effect in row) {
					if (effect != null) {
						effect.Display(1.2f, true, animation, 0f);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Cancels every non-null cell background effect. Does nothing before BuildEffects has created
	/// the grid.
	/// </summary>
	private void CancelBGAnimations() {
		if (_bgEffects == null) {
			return;
		}
		
		foreach (var row in _bgEffects) {
			foreach (var effect in row) {
				if (effect != null) {
					effect.CancelAnimation();
				}
			}
		}
	}
	
	/// <summary>
	/// x is the reel and y is the row. The reel plays the swap at that row after the delay.
	/// </summary>
	private void PlaySwapAnimation(int x, int y, Symbol target, string animation, float delay) {
		Debug.Log("Swap Animation at " + x + " " + y);
		Reels[x].PlaySwapAnimation(y, target, animation, delay);
	}
	
	/// <summary>
	/// The board text stays up 0.1 s per payline, matching the spray's pacing. Example: 20 paylines
	/// give 2 s.
	/// </summary>
	public void ShowAllPaylines() {
        this.GameLogic.UI.ShowBoardText("Paylines", Config.Paylines.Count * .1f);
        
        StartCoroutine("PaylineSpray");
	}
	
	/// <summary>
	/// Draws each configured payline as a trail, 0.1 s apart. Spin stops this coroutine by name.
	/// </summary>
	public System.Collections.IEnumerator PaylineSpray() {
		foreach (Payline payline in Config.Paylines) {
			WinningLine line = new WinningLine() { Payline = payline };
			
			DisplayTrail(line);
			
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	/// <summary>
	/// The deadline is absolute, Time.fixedTime + delta, and Update compares it against
	/// Time.fixedTime. The returned entry's Valid flag decides whether its callback runs when due.
	/// </summary>
	public TimerEntry AddTimerEntry(float delta, Action callback) {
		TimerEntry entry = new TimerEntry() { 
			Callback = callback, 
			Time = Time.fixedTime + delta
		};
		
		TimerQueue.Add(entry);
		return entry;
	}
	
	/// <summary>
	/// Lands one reel on the final position from the state machine's last spin. Reels are expected
	/// to stop in order starting from reel 0, because the landing zone carries from one reel to the
	/// next.
	/// </summary>
	public void StopSpinning(int reelIndex, bool instant = false, List<int> anticipationSymbols = null, SyncReelStopData syncData = null, bool userStopped = false, AnticipationResults anticipationResults = null, bool respinStop = false, int respinCurve = 0) {
		if (reelIndex == 0) {
			_minLandingZone = 0;
		}

		// Validate the respin curve
		AnimationCurve curve = null;
		// A respinCurve index past the end of the list leaves curve null.
		if (RespinStopCurve.Count > respinCurve) {
			curve = RespinStopCurve[respinCurve];
		}
		
		_minLandingZone = Reels[reelIndex].CompleteSpinAt(this.SlotsStateMachine.LastSpin.Result.FinalPositions[reelIndex], false, anticipationSymbols, syncData, userStopped, anticipationResults, respinStop, curve, RespinStopDuration, RespinLandingAnimation, ReplayShakeAudio, _minLandingZone);
	}
	
	/// <summary>
	/// grants must have an entry for every reel, indexed by reel.
	/// </summary>
	public void SetResourceGrantSymbols(List<List<Resource>> grants) {
		for (int i = 0; i < Reels.Count; i++) {
			Reels[i].ResourceGrantSymbols = grants[i];
		}
	}

	public void UpdateTeaseSwapSymbols() {
		for (int i = 0; i < Reels.Count; i++) {
			Reels[i].UpdateTeaseSwapSymbols();
		}
	}
	
	/// <summary>
	/// Turns the sending reel into its index. The index is -1 if the sender is not in the list.
	/// </summary>
	private void reelView_OnSpinCompleted(object sender, EventArgs e) {
		RaiseSpinComplete(reels.IndexOf(sender as ReelView));
	}
	
	private void reelView_OnReelTouched(object sender, EventArgs e) {
		RaiseReelTouched(reels.IndexOf(sender as ReelView));
	}

	/// <summary>
	/// Draws a static payline trail. The points are a lead-in at reel 0's left edge, each reel's
	/// marked cell centre, and an exit at the last reel's right edge, so Mask.Count + 2 points in
	/// all.
	/// </summary>
	private void DisplayLine(WinningLine line) {
		ClearLines();
		var lineObject = (GameObject)GameObject.Instantiate(PaylineRenderer, Vector3.zero, Quaternion.identity);
		var lineRenderer = lineObject.GetComponent<Trail>();
		
		lineObject.transform.parent = Content.transform;
		lineObject.transform.localRotation = Quaternion.identity;
        lineObject.transform.localPosition = Vector3.zero;
		
		//Render the Payline
		Trail.Point[] paylinePoints = new Trail.Point[line.Payline.Mask.Count + 2];
		paylinePoints[0] = new Trail.Point(Content.transform.position + ConvertMaskToGlobalPosition(line.Payline.Mask[0], 0, 0), Quaternion.identity);
		
		for (int i = 0; i < line.Payline.Mask.Count; i++) {
			paylinePoints[i + 1] = new Trail.Point(Content.transform.position + ConvertMaskToGlobalPosition(line.Payline.Mask[i], i), Quaternion.identity);
			
			// The payout text goes at the middle reel, floor(ReelCount / 2), which is reel 2 for 5
			// reels.
			if (i == Math.Floor(Config.ReelCount / 2.0f)) {
                PaylineWinDisplay.gameObject.SetActive(true);
				PaylineWinDisplay.text = line.Payout.GetScaledPayout(User.BetAmount, User, line.Multiplier).Count.ToString();
				PaylineWinDisplay.Commit();
				
				var textPos = ConvertMaskToGlobalPosition(line.Payline.Mask[i], i);
				textPos.z = PaylineWinDisplay.transform.localPosition.z;
				PaylineWinDisplay.transform.localPosition = textPos;
			}
		}
		
		paylinePoints[line.Payline.Mask.Count + 1] = new Trail.Point(Content.transform.position + ConvertMaskToGlobalPosition(line.Payline.Mask[line.Payline.Mask.Count - 1], line.Payline.Mask.Count - 1, 2), Quaternion.identity);
		
		lineRenderer.requiredPoints = paylinePoints;
		lineRenderer.lifeTime = 10f;
		lineRenderer.BuildLine();
		
		RenderedLines.Add(lineObject);
	}

	/// <summary>
	/// Draws an animated box around each marked cell. Each box's object starts at one corner and
	/// visits the other three before coming back, 0.2 / speedScale s per side. After 1 s more its
	/// sequence destroys it.
	/// </summary>
	private void DisplayBorders(WinningLine line, MachineMask mask, bool displayWinning = false, float speedScale = 1, float lifeTime = 0) {
		// Skip border rendering if missing the border prefab
		if (BorderRenderer == null) {
			return;
		}

		for (int i = 0; i < mask.Count; i++) {
			for (int j = 0; j < mask[i].Count; j++) {
				if (mask[i][j] == true) {
					var lineObject = (GameObject)GameObject.Instantiate(BorderRenderer, Vector3.zero, Quaternion.identity);
					
					if (lifeTime != 0) {
						lineObject.GetComponent<Trail>().lifeTime = lifeTime;
					}
					
					lineObject.transform.parent = Content.transform;
					lineObject.transform.localRotation = Quaternion.identity;
				
					Sequence trailSequence = new Sequence();
					
					// rect.y is the cell's lower edge, because ConvertMaskIndexToGlobalRect
					// subtracts a whole symbol height, and rect.height is positive.
					var rect = ConvertMaskIndexToGlobalRect(mask[i], i, j);
					Vector3 topLeft = new Vector3(rect.x, rect.y, 0.1f);
					Vector3 topRight = new Vector3(rect.x + rect.width, rect.y, 0.1f);
					Vector3 bottomRight = new Vector3(rect.x + rect.width, rect.y + rect.height, 0.1f);
					Vector3 bottomLeft = new Vector3(rect.x, rect.y + rect.height, 0.1f);
					
					trailSequence.Append(HOTween.To(lineObject.transform, 0.2f / speedScale, new TweenParms().Prop("localPosition", topLeft)));
					trailSequence.Append(HOTween.To(lineObject.transform, 0.2f / speedScale, new TweenParms().Prop("localPosition", bottomLeft)));
					trailSequence.Append(HOTween.To(lineObject.transform, 0.2f / speedScale, new TweenParms().Prop("localPosition", bottomRight)));
					trailSequence.Append(HOTween.To(lineObject.transform, 0.2f / speedScale, new TweenParms().Prop("localPosition", topRight)));
					trailSequence.AppendInterval(1.0f);
					trailSequence.AppendCallback(() => GameObject.Destroy(lineObject.gameObject));
					
					lineObject.transform.localPosition = topRight;
					
					// The win amount is shown once, at the middle reel's marked cell, and needs a
					// non-null line.
					if (displayWinning && i == Math.Floor(Config.ReelCount / 2.0f)) {
	                    PaylineWinDisplay.gameObject.SetActive(true);
						PaylineWinDisplay.text = line.Payout.GetScaledPayout(User.BetAmount, User, line.Multiplier).Count.ToString();
						PaylineWinDisplay.Commit();
						
						// Vector3.Lerp clamps t to 0..1. With the parent at z 1500 the text sits
						// at 0.8 of the target point. At z 1200 or less, but above 0, it sits at
						// the target.
						PaylineWinDisplay.transform.position = Vector3.Lerp(Vector3.zero, new Vector3(rect.x + rect.width / 2.0f, rect.y + rect.height / 2.0f + 90.0f, PaylineWinDisplay.transform.parent.position.z), 1200.0f / PaylineWinDisplay.transform.parent.position.z);
					}
					
					RenderedLines.Add(lineObject);
					TrailSequences.Add(trailSequence);
					
					trailSequence.Play();
				}
			}
		}
	}
	
	/// <summary>
	/// Sequences from trails and borders. ClearLines kills them before removing the objects they
	/// move.
	/// </summary>
	private List<Sequence> TrailSequences = new List<Sequence>();
	/// <summary>
	/// Moves a trail object through the payline's cell centres and records the same path in
	/// requiredPoints. Example: 5 reels take 0.05 + 4 * 0.1 + 0.05 = 0.5 s at speedScale 1.
	/// </summary>
	private void DisplayTrail(WinningLine line, bool displayWinning = false, float speedScale = 1, float lifeTime = 0) {
		var lineObject = (GameObject)GameObject.Instantiate(PaylineRenderer, Vector3.zero, Quaternion.identity);
		
		if (lifeTime != 0) {
			lineObject.GetComponent<Trail>().lifeTime = lifeTime;
		}
		
		lineObject.transform.parent = Content.transform;
		lineObject.transform.localRotation = Quaternion.identity;

		// Mask.Count + 1 points: one per reel plus the exit at the last reel's right edge.
		Trail.Point[] paylinePoints = new Trail.Point[line.Payline.Mask.Count + 1];
		
		// The trail starts at reel 0's left edge (edgeOffset 0) and moves to the first centre in
		// 0.05 s.
		lineObject.transform.localPosition = ConvertMaskToGlobalPosition(line.Payline.Mask[0], 0, 0);
		
		Sequence trailSequence = new Sequence();
		for (int i = 0; i < line.Payline.Mask.Count; i++) {
			Vector3 pos = ConvertMaskToGlobalPosition(line.Payline.Mask[i], i);
			paylinePoints[i] = new Trail.Point(Content.transform.position + pos, Quaternion.identity);
			trailSequence.Append(HOTween.To(lineObject.transform, i == 0 ? 0.05f / speedScale : 0.1f / speedScale, new TweenParms().Prop("localPosition", pos, false).Ease(EaseType.Linear)));
			
			if (displayWinning && i == Math.Floor(Config.ReelCount / 2.0f)) {
                PaylineWinDisplay.gameObject.SetActive(true);
				PaylineWinDisplay.text = line.Payout.GetScaledPayout(User.BetAmount, User, line.Multiplier).Count.ToString();
				PaylineWinDisplay.Commit();
				
				PaylineWinDisplay.transform.position = Vector3.Lerp(Vector3.zero, new Vector3(pos.x, pos.y + 90.0f, PaylineWinDisplay.transform.parent.position.z), 1200.0f / PaylineWinDisplay.transform.parent.position.z);
			}
		}
		
		trailSequence.Append(HOTween.To(lineObject.transform, 0.05f / speedScale, new TweenParms().Prop("localPosition", ConvertMaskToGlobalPosition(line.Payline.Mask[line.Payline.Mask.Count - 1], line.Payline.Mask.Count - 1, 2), false).Ease(EaseType.Linear)));
		paylinePoints[paylinePoints.Length - 1] = new Trail.Point(Content.transform.position + ConvertMaskToGlobalPosition(line.Payline.Mask[line.Payline.Mask.Count - 1], line.Payline.Mask.Count - 1, 2), Quaternion.identity);
		
		// At the end the object is set exactly at the exit point and stops emitting. It is checked
		// for null because it may already have been destroyed.
		trailSequence.AppendCallback(() => {
			if (lineObject != null) {
				lineObject.transform.localPosition = ConvertMaskToGlobalPosition(line.Payline.Mask[line.Payline.Mask.Count - 1], line.Payline.Mask.Count - 1, 2);
				lineObject.GetComponent<Trail>().endEmit = true;
			}
		});
		
		RenderedLines.Add(lineObject);
		TrailSequences.Add(trailSequence);
		
		trailSequence.Play();
		lineObject.GetComponent<Trail>().requiredPoints = paylinePoints;
	}
	
	/// <summary>
	/// Each reel focuses the cells of its own column of the mask. The mask must not have more
	/// columns than there are reels.
	/// </summary>
	private void FocusSymbols(MachineMask mask, FocusLevel focusLevel) {
		for (int i = 0; i < mask.Count; i++) {
			ReelView reel = Reels[i];
			
			if (reel != null) {
				reel.FocusSymbolsInMask(mask[i], AnimationLibrary, focusLevel, i);
			}
		}
	}
	
	/// <summary>
	/// Reels covered by the payout focus their payline cells. Reels past the payout count get a
	/// null mask.
	/// </summary>
	private void FocusSymbols(WinningLine line, FocusLevel focusLevel) {
		for (int i = 0; i < line.Payout.Count; i++) {
			ReelView reel = Reels[i];
			
			if (reel != null) {
				reel.FocusSymbolsInMask(line.Payline.Mask[i], AnimationLibrary, focusLevel, i);
			}
		}
		
		for (int i = line.Payout.Count; i < Config.ReelCount; i++) {
			ReelView reel = Reels[i];
			
			if (reel != null) {
				reel.FocusSymbolsInMask(null, AnimationLibrary, focusLevel, i);
			}
		}
	}
    
	/// <summary>
	/// Focuses every symbol with the scatter payout's name on all reels, wherever it sits.
	/// </summary>
	private void FocusSymbols(WinningScatter scatter, FocusLevel focusLevel) {
        for (int i = 0; i < Config.ReelCount; i++) {
			ReelView reel = Reels[i];
			
			if (reel != null) {
                reel.FocusSymbolsOfName(scatter.Payout.Symbol.Name, focusLevel);
			}
		}
	}
	
	private void BonusAnimateSymbols(Symbol symbol) {
        for (int i = 0; i < Config.ReelCount; i++) {
			ReelView reel = Reels[i];
			
			if (reel != null) {
                reel.BonusAnimateSymbols(symbol, AnimationLibrary);
			}
		}
	}
	
	/// <summary>
	/// Also removes the dim overlay.
	/// </summary>
	private void StopAllSymbolAnimations() {
		for (int i = 0; i < Reels.Count; i++) {
			var reel = Reels[i];
			
			if (reel != null) {
				reel.StopAllSymbolAnimations();
			}
		}
		
		RemoveBGDim();
	}
    
    /// <summary>
    /// Each reel dims its symbols, and then the dim overlay is switched on.
    /// </summary>
    private void DimEverything()
    {
        for (int i = 0; i < Reels.Count; i++)
        {
            ReelView reel = Reels[i];

            if (reel != null )
            {
                reel.DimEverything();
            }
        }
        ApplyBGDim();
    }
	
	/// <summary>
	/// Returns the point for the first true row in reel reelNumber's mask. edgeOffset 0 is the left
	/// edge, 1 the centre and 2 the right edge. Example: ReelRect (-250, 150, 500, 300), 5 reels
	/// and 3 rows give (-100, -100) for reel 1, row 2, centre.
	/// </summary>
	private Vector3 ConvertMaskToGlobalPosition(List<bool> lineMask, int reelNumber, int edgeOffset = 1) {
		float symbolWidth = ReelRect.z / Config.ReelCount;
		float symbolHeight = ReelRect.w / Config.VisibleSymbolsPerReel;
		for (int i = 0; i < lineMask.Count; i++) {
			if (lineMask[i]) {
				Vector3 position = new Vector3(
					(float)((double)ReelRect.x + (reelNumber * symbolWidth) + (edgeOffset * (symbolWidth / 2.0f))), 
					(float)((double)ReelRect.y - (i * symbolHeight) - (symbolHeight / 2.0f)), 
					-0.15f
				);
				
				return position;
			}
		}
		
		// A mask with no true row yields Vector3.zero.
		return Vector3.zero;
	}

	/// <summary>
	/// Rectangle of the first marked cell, with y at the cell's lower edge. y is 0 when nothing is
	/// marked.
	/// </summary>
	private Rect ConvertMaskToGlobalRect(List<bool> lineMask, int reelNumber) {
		float symbolWidth = ReelRect.z / Config.ReelCount;
		float symbolHeight = ReelRect.w / Config.VisibleSymbolsPerReel;
		
		float x = (float)((double)ReelRect.x + (reelNumber * symbolWidth));
		float y = 0.0f;
		for (int i = 0; i < lineMask.Count; i++) {
			if (lineMask[i]) {
				y = (float)((double)ReelRect.y - (i * symbolHeight) - symbolHeight);
				break;
			}
		}
		
		return new Rect(x, y, symbolWidth, symbolHeight);
	}
	
	/// <summary>
	/// Same as ConvertMaskToGlobalRect but for the given row. y stays 0 when that row is not
	/// marked.
	/// </summary>
	private Rect ConvertMaskIndexToGlobalRect(List<bool> lineMask, int reelNumber, int index) {
		float symbolWidth = ReelRect.z / Config.ReelCount;
		float symbolHeight = ReelRect.w / Config.VisibleSymbolsPerReel;
		
		float x = (float)((double)ReelRect.x + (reelNumber * symbolWidth));
		float y = 0.0f;
		if (lineMask[index]) {
			y = (float)((double)ReelRect.y - (index * symbolHeight) - symbolHeight);
		}
		
		return new Rect(x, y, symbolWidth, symbolHeight);
	}

	/// <summary>
	/// Sequences are killed first, so no pending tween or destroy callback runs afterwards. Objects
	/// with a Trail fade out through Die, and the rest are destroyed.
	/// </summary>
	private void ClearLines() {
		foreach (var sequence in TrailSequences) {
			sequence.Kill();
		}
		TrailSequences.Clear();
		
		foreach (var line in RenderedLines) {
			if (line != null && line.GetComponent<Trail>() != null) {
				line.GetComponent<Trail>().Die();
			}
			else {
				GameObject.Destroy(line);
			}
		}
		RenderedLines.Clear();
	}

	/// <summary>
	/// Plays the background's transition sound when one is named and ducks the background audio
	/// while it plays.
	/// </summary>
	public void PlayFreespinSound() {
		if(!String.IsNullOrEmpty(GameLogic.Background.FreeSpinTransitionSound)) {
			GameLogic.DuckBGAudio(SlotsAudioManager.Instance.PlaySound(GameLogic.Background.FreeSpinTransitionSound, MachineName, 1.0f, 0f));
		}
	}

	public void PlayBonusSound() {
		if(!String.IsNullOrEmpty(GameLogic.Background.BonusTransitionSound)) {
			GameLogic.DuckBGAudio(SlotsAudioManager.Instance.PlaySound(GameLogic.Background.BonusTransitionSound, MachineName, 1.0f, 0f));
		}
	}

	public void StopSounds() {
		SlotsAudioManager.Instance.Stop();
	}
	public void RaiseWaitComplete() {
		if (this.OnWaitComplete != null) {
			OnWaitComplete(this, EventArgs.Empty);
		}
	}
	
	public void RaiseFreeSpin(string tradeSource = null) {
		if (this.OnFreeSpin != null) {
			OnFreeSpin(this, new FreeSpinEventArgs(tradeSource));
		}
	}
	
	public void RaiseBonusRound() {
		if (this.OnBonusRound != null) {
			OnBonusRound(this, EventArgs.Empty);
		}
	}
	
	/// <summary>
	/// Ends big-win display and autospin and flushes mandatory animations before OnDouble is
	/// raised.
	/// </summary>
	public void RaiseDouble() {
		GameLogic.UI.CancelBigWin();
		GameLogic.Autospinning = false;
		this.RaiseFlushMandatoryAnimations();
		
		if (this.OnDouble != null) {
			OnDouble(this, EventArgs.Empty);
		}
	}
	
	public void RaiseCannotAffordSpin() {
		if (this.OnCannotAffordSpin != null) {
			OnCannotAffordSpin(this, EventArgs.Empty);
		}
	}
	
	public void RaiseAnimationComplete() {
		if (this.OnAnimationComplete != null) {
			OnAnimationComplete(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Raises the same event as RaiseAnimationComplete, with log lines around it.
	/// </summary>
	public void DelayedRaiseAnimationComplete () {
		Debug.Log ("RAISING ANIMATION COMPLETE");
		if (this.OnAnimationComplete != null) {
			OnAnimationComplete(this, EventArgs.Empty);
			Debug.Log ("RAISING ANIMATION COMPLETE");
		}
	}

    // Generates a pixel perfect background snapshot, given the second camera setup

    public GameObject TakeSnapshot(Camera cam)
    {

	//Enable Camera on screenshot from where its location
		cam.gameObject.SetActive(true);
		// The snapshot camera is switched on and placed at this view's pose. It renders into a
		// temporary 2048x1536 texture, which becomes a tk2d sprite anchored at its centre (1024,
		// 768).
		cam.transform.position = this.transform.position;
		cam.transform.rotation = this.transform.rotation;
		//Render it
		cam.targetTexture = RenderTexture.GetTemporary(2048, 1536);
		cam.Render();
        GameObject go = tk2dSprite.CreateFromTexture(cam.targetTexture, tk2dSpriteCollectionSize.ForResolution(1.0f, 2048, 1536), new Rect (0, 0, 2048, 1536), new Vector2(1024, 768));
        // The sprite is placed at this view's position with Content's local z added. It is
        // returned inactive and the camera is switched off, so the caller decides when to show it.
        go.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, this.transform.position.z + Content.transform.localPosition.z);
        
        // Maintain pixel perfection
        go.GetComponent<tk2dSprite>().MakePixelPerfect();
        
        //Disable all for realtime
        go.SetActive(false);
		cam.gameObject.SetActive(false);
        
        return go;
    }	

    public void SaveUser()
	{
		UserManager.Instance.Save(false);
	}
	
	/// <summary>
	/// Waits ten end-of-frame yields before saving the user.
	/// </summary>
	System.Collections.IEnumerator DelaySave()
	{
		for(int i = 0; i < 10; ++i)
		{
			yield return new WaitForEndOfFrame();
		}

		UserManager.Instance.Save(false);
	}
	
	private void ApplyBGDim()
	{
		if (BGDim != null){
			BGDim.SetActive(true);
		}
	}
	
	private void RemoveBGDim()
	{
		if (BGDim != null){
			BGDim.SetActive(false);
		}
	}
	
	public void WipeStickySymbols()
	{
		for (int i = 0; i < Config.ReelCount; ++i) {
			reels[i].WipeStickySymbols();
		}
	}
	
	/// <summary>
	/// The type of the first buff decides the handling for the whole list. Each reel receives only
	/// the buffs whose X equals its index, staggered 0.05 s per reel. An empty list returns at
	/// once.
	/// </summary>
	public void UpdateStickySymbols(List<StickySymbolBuff> stickies, bool endOfSpin = true, bool dimmable = false, bool showAnimation = false)
	{
		if (stickies.Count == 0)
		{
			return;
		}
		
		//Move all stickies and overlays forward one frame.
		bool hasSync = false;
		
		// Dim overall as needed
		if (stickies[0] is MeltingStickySymbolBuff && dimmable) {
				// Melting stickies that are dimmable dim every reel and the background first.
				DimEverything();
		}		
		
		for (int i = 0; i < Config.ReelCount; ++i) {
			//Pick out stickies for this reel.
			List<StickySymbolBuff> stickiesForReel = new List<StickySymbolBuff>();
			foreach (StickySymbolBuff sticky in stickies) {
				if (sticky.X == i) {
					stickiesForReel.Add(sticky);
				}
			}
			
			//Send them down into their respective reels.
			if (stickies[0] is MeltingStickySymbolBuff) {
				//We need the symbols from the layout for clearing off the wild.
				MeltingStickySymbolBuff meltingStickySymbolBuff = stickies[0] as MeltingStickySymbolBuff;
				
				// Reads symbols and the clear pattern from the current screen's config. This
				// assumes the current screen is a SlotMachineView.
				List<Symbol> symbols = (this.GameLogic.CurrentScreen as SlotMachineView).Config.Symbols;
				string stickyClearPattern = (this.GameLogic.CurrentScreen as SlotMachineView).Config.StickyClearPattern;
				// The pattern is split on ':', and its third field, or else its second, is the
				// number of melt states. Example: "x:4" gives 4 and "x:4:6" gives 6. A missing
				// second field throws.
				string[] pattern = stickyClearPattern.Split(':');
				int numberOfStates = 0;
				if(pattern.Length > 2 && pattern[2] != null) {
					numberOfStates = System.Convert.ToInt32(pattern[2]);
				} else {
					numberOfStates = System.Convert.ToInt32(pattern[1]);
				}
				
				List<Symbol> meltingSymbols = new List<Symbol>();
				// Each state uses the stuck symbol's respin-animation symbol if one is named,
				// otherwise "Wild" plus the index. Find adds null for names missing from the
				// config.
				for(int wildIndex = 0; wildIndex < numberOfStates; ++wildIndex) {
					if(meltingStickySymbolBuff.StuckSymbol.RespinAnimation != null && meltingStickySymbolBuff.StuckSymbol.RespinAnimation != string.Empty) {
						meltingSymbols.Add (symbols.Find(s => s.Name == meltingStickySymbolBuff.StuckSymbol.RespinAnimation));
					} else {
						meltingSymbols.Add (symbols.Find(s => s.Name == "Wild" + wildIndex));
					}
				}
				
				reels[i].MeltingStickySymbols(stickiesForReel, i * 0.05f, meltingSymbols, endOfSpin, showAnimation, MeltingAnimation);
				// When shown with animation, the reel speeds are raised to 40.
				if(showAnimation)
				{
					reels[i].ChangeReelSpeeds(40.0f);
				}
			} else if (stickies[0] is SyncHiddenSymbolBuff) {
				// Sync-hidden reveals play one shared sound after the loop.
				hasSync = true;
				reels[i].ShowSyncHiddenSymbols(stickiesForReel, i * 0.05f);
			} else if (stickies[0] is SuperStackSymbolBuff) {
			} else if (stickies[0] is SuperSymbolReplaceBuff) {
			} else if (stickies[0] is StickySymbolBuff) {
				// Every listed buff type is a StickySymbolBuff, so this branch must stay last. The
				// super-stack and super-symbol-replace branches above deliberately make no reel
				// call.
				reels[i].StickySymbols(stickiesForReel, i * 0.05f);
			}
		}
		
		//Play shiny noise for sync symbols
		if (hasSync) {
			SlotsAudioManager.Instance.PlaySound("CloudReveal", MachineName, 0.25f, 0f);
		}
	}
	
	// Positions the slot machine window for in game states
    public void SetPosition(string position, bool animate = true) {
		// The tournament position blends toward the tablet position as the screen's
		// height-to-width ratio rises from 0.625 to 0.75. Example: 0.6875 is halfway, 4:3 is fully
		// tablet, and 16:9 (0.5625) stays at the phone position.
		Vector3 slotMachinePosition;
		Vector3 prefabsMachinePosition;
		
		float minRatio = 0.625f;
		float maxRatio = 0.75f;

		float ratio = (float)Screen.height / (float)Screen.width;
		if (ratio > maxRatio) {
			ratio = maxRatio;
		}
		float interpolatedValue = (ratio - minRatio) / (maxRatio - minRatio);
		
        switch (position) {
            case SlotMachineView.SCREEN_POSITION_TOURNAMENT:
			{
				slotMachinePosition = TournamentPosition;
				
				// Ratios at or below 0.625 give a non-positive blend value and keep the phone
				// tournament position.
				if (interpolatedValue > 0) {
					slotMachinePosition = Vector3.Lerp(TournamentPosition, TabletTournamentPosition, interpolatedValue);
				}
				
				// In tournament mode, added prefabs move to local x -172. Otherwise they return to
				// the local origin.
				prefabsMachinePosition = new Vector3(-172.0f, 0.0f, 0.0f);
                break;
			}
            case SlotMachineView.SCREEN_POSITION_DEFAULT:
            default:
                slotMachinePosition = DefaultPosition;
                prefabsMachinePosition = new Vector3(0.0f, 0.0f, 0.0f);
                break;
        }
		
		// Animated moves take 0.5 s through HOTween. Otherwise positions are set at once.
		if (animate) {
			HOTween.To(transform, 0.5f, new TweenParms().Prop("localPosition", slotMachinePosition));
			foreach (var prefab in AddedPrefabs) {
				HOTween.To(prefab.transform, 0.5f, new TweenParms().Prop("localPosition", prefabsMachinePosition));
			}
		}
		else {
			transform.localPosition = slotMachinePosition;
			foreach (var prefab in AddedPrefabs) {
				prefab.transform.localPosition = prefabsMachinePosition;
			}
		}
	}

	/// <summary>
	/// The machine UI is destroyed first, while UI is still set. References are then cleared.
	/// </summary>
	private void OnDestroy() {
        UI.DestroyMachineUI(); // Destroy the Machine UI GameObject to prevent direct destruction error

        // Free remaining game objects

        SymbolBGEffectPrefab = null;
        AnimationLibrary = null;

        // views

        Content = null;
        PaylineWinDisplay = null;
        PaylineRenderer = null;
        BorderRenderer = null;
        StaticPaylineRenderer = null;
        GameLogic = null;
        DooberSpawnerPrefab = null;
        DooberTarget = null;
        HighlightEffect = null;
        AnimationLibrary = null;
        BGDim = null;
        SwapAnimationDoober = null;
        SymbolBGEffectPrefab = null;
		SyncHiddenPrefab = null;
		ResourceGrantDoober = null;
		ResourceGrantEffects = null;
		UI = null;

		// The effect grids are cleared too. The guarded methods such as HideAllHighlights,
		// PlayBGAnimation and CancelBGAnimations return early on null grids.
		_dooberSpawners = null;
		_bgEffects = null;
		_symbolHighlights = null;
		_reelHighlights = null;
		_superSymbolHighlights = null;
    }
}
