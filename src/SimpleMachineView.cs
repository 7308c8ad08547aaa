using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Engine;
using UnityEngine;

/// <summary>
/// The reels of a simple machine and its play: reads the machine's config ("&lt;machine&gt;_Simple"), shows
/// its reels and paylines, takes the UI's spin and bet buttons, and plays each spin as a queue of machine
/// operations: spin the reels, stop them on the result, show the wins and paylines, the big win and a
/// level up, update the experience, then give the buttons back.
/// </summary>
public class SimpleMachineView : SimpleMachineFeature
{
	/// <summary>
	/// What the last spin played
	/// </summary>
	public class SpinInfo
	{
		public Spin Spin { get; set; }

		/// <summary>
		/// Whether the spin is the machine's own (its win replaces the win meter) rather than one added to it
		/// </summary>
		public bool IsPrimaryMachine { get; set; }
	}

	/// <summary>
	/// The reels, left to right; the config's reels are made when none are set
	/// </summary>
	public List<SimpleReelView> Reels;
	public float ReelSpacing = 1.2f;
	public GameObject ReelAnticipationPrefab;
	public SimplePaylinesView Paylines;
	public SimpleTransition IntroTransition;

	/// <summary>
	/// Seconds each payline shows while the wins cycle
	/// </summary>
	public float PaylineCycleSeconds = 2f;

	/// <summary>
	/// The bounce of a reel landing (the config's bounce, when it has one, replaces it)
	/// </summary>
	public AnimationCurve StopCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.08f, 0.15f), new Keyframe(0.2f, 0f));

	public ISlotMachine Machine { get; private set; }

	public SpinInfo LastSpinResult { get; private set; }

	private MachineOperationQueue Queue = new MachineOperationQueue();
	private bool Spinning;
	private bool AutoSpinning;
	private bool SpinDown;
	private float LastSpinClick;

	private SlotConfig Config
	{
		get { return Machine.Config; }
	}

	private UILogic UI
	{
		get { return Root.UI; }
	}

	protected override void Awake()
	{
		base.Awake();
		LastSpinResult = new SpinInfo();
	}

	void Start()
	{
		SlotConfig config = LoadConfig();
		if (config == null)
		{
			Application.LoadLevel("LobbyLoader");
			return;
		}

		Machine = new SlotMachine(config, null);

		BuildReels();
		if (Paylines != null)
		{
			Paylines.Setup(config.Paylines);
		}

		if (config.StopBounceDistance > 0)
		{
			float down = config.StopBounceDownTime > 0 ? config.StopBounceDownTime : 0.1f;
			float up = config.StopBounceUpTime > 0 ? config.StopBounceUpTime : 0.1f;
			StopCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(down, config.StopBounceDistance), new Keyframe(down + up, 0f));
		}

		if (UI == null)
		{
			Debug.LogError("Failed to find UILogic in scene");
			return;
		}

		InitUI();

		StatsManager.Instance.QuickEvent("MachineLoad_Completed", false);
		ChallengeManager.Instance.OnEnterMachine(config.Name);

		StartCoroutine(Enter());
	}

	/// <summary>
	/// Into the machine, once its UI has started: the transition, then the machine's UI, music and buttons.
	/// </summary>
	private IEnumerator Enter()
	{
		yield return null;

		Queue.Push(new ShowTransitionOperation(IntroTransition));
		Queue.Push(new ShowMachineUIOperation(true));
		Queue.Append(new ChangeMusicOperation(this, LoadAsset<AudioClip>(Root.MachineName + "Audio/Music"), 1f));
		Queue.Append(new SetSpinButtonStateOperation(this, Root.ButtonStateOverride));
		Queue.Append(new ShowBetButtonStateOperation(this, true));
		Queue.Execute();
	}

	void OnDestroy()
	{
		Queue.ClearBackgroundQueue();
		CancelInvoke();

		if (UI == null)
		{
			return;
		}

		UI.OnUISpin_Down -= UISpin_Down;
		UI.OnUISpin_Up -= UISpin_Up;
		UI.OnUIAddBet -= UIAddBet;
		UI.OnUISubBet -= UISubBet;
		UI.OnUIMaxBet -= UIMaxBet;
		UI.OnGotoLobby -= UI_OnGotoLobby;
		UI.OnUIMenuClicked -= UI_OnUIMenuClicked;
		UI.DestroyMachineUI();
	}

	/// <summary>
	/// Loads an asset of the machine: from its bundle when it came in one, else from Resources.
	/// </summary>
	public T LoadAsset<T>(string path) where T : UnityEngine.Object
	{
		if (SlotLoader.LatestLoader != null && SlotLoader.LatestLoader.Bundle != null)
		{
			T asset = SlotLoader.LatestLoader.Bundle.LoadAsset<T>(path);
			if (asset != null)
			{
				return asset;
			}
		}
		return Resources.Load<T>(path);
	}

	/// <summary>
	/// Calls the action on each visible symbol whose place the mask holds.
	/// </summary>
	public void MaskSymbols(MachineMask mask, Action<SimpleSymbol> action)
	{
		for (int reel = 0; reel < mask.Count && reel < Reels.Count; reel++)
		{
			ReelMask rows = mask[reel];
			for (int row = 0; row < rows.Count; row++)
			{
				if (!rows[row])
				{
					continue;
				}

				SimpleSymbol symbol = Reels[reel].GetSymbolAtIndex(row);
				if (symbol != null)
				{
					action(symbol);
				}
			}
		}
	}

	#region Setup

	private SlotConfig LoadConfig()
	{
		string configName = Root.MachineName + "_Simple";
		TextAsset text = LoadAsset<TextAsset>(configName);
		if (text == null)
		{
			Debug.LogError("Failed to load simple machine config: " + configName);
			return null;
		}

		SlotConfig config;
		using (MemoryStream stream = new MemoryStream(text.bytes))
		{
			config = new SlotConfig(stream);
		}

		int variant = 0;
		if (config.MachineVariants > 1)
		{
			UserManager userManager = UserManager.Instance;
			string experimentName = "Machine" + config.Name;
			if (!userManager.HasExperiment(experimentName))
			{
				userManager.SetExperimentOverrides(new List<Experiment>() { new Experiment() { Name = experimentName, Type = "Split", Value = config.MachineVariants } });
			}
			variant = userManager.GetExperiment(experimentName);
		}
		config.SymbolVariants.SetVariant(variant);
		config.LayoutVariants.SetVariant(variant);
		config.AnticipationVariant.SetVariant(variant);
		config.PaylineVariants.SetVariant(variant);
		config.PayoutVariants.SetVariant(variant);

		return config;
	}

	private void BuildReels()
	{
		if (Reels.Count == 0)
		{
			Reels.AddRange(GetComponentsInChildren<SimpleReelView>());
		}

		for (int i = Reels.Count; i < Config.ReelCount; i++)
		{
			GameObject go = new GameObject("Reel" + (i + 1));
			go.transform.SetParent(transform, false);
			go.transform.localPosition = new Vector3(i * ReelSpacing, 0f, 0f);
			Reels.Add(go.AddComponent<SimpleReelView>());
		}

		string[] startPositions = string.IsNullOrEmpty(Config.ReelStartPositions) ? new string[0] : Config.ReelStartPositions.Split(',');
		for (int i = 0; i < Reels.Count && i < Config.ReelCount; i++)
		{
			int start;
			if (i >= startPositions.Length || !int.TryParse(startPositions[i].Trim(), out start))
			{
				start = UnityEngine.Random.Range(0, Config.Layout[i].Count);
			}
			Reels[i].Setup(Config.Layout[i], Config.VisibleSymbolsPerReel, start);
		}
	}

	private void InitUI()
	{
		UI.InitMachineUI(Config);

		tk2dUIManager.Instance.UICamera = UI.Camera;
		UI.Camera.gameObject.SetActive(true);

		BaseMachineSpecificUI machineUI = UI.CurrentSlotMachineUI;
		machineUI.SetHighRollerUIState(false);
		machineUI.ToggleDoubleOrNothing(false);
		machineUI.ToggleWatchToEarn(false);
		machineUI.UpdateCredits(UserManager.Instance.User.Credits, true, false);
		machineUI.UpdateWin(0, false, true);
		machineUI.UpdateExp(UserManager.Instance.User.Exp, true, 1f);
		UI.UIAdjustmentsAllowed = true;

		UI.OnUISpin_Down += UISpin_Down;
		UI.OnUISpin_Up += UISpin_Up;
		UI.OnUIAddBet += UIAddBet;
		UI.OnUISubBet += UISubBet;
		UI.OnUIMaxBet += UIMaxBet;
		UI.OnGotoLobby += UI_OnGotoLobby;
		UI.OnUIMenuClicked += UI_OnUIMenuClicked;

		UI.ActivateUI();

		AdjustBet(0, false);
	}

	#endregion

	#region Bets

	/// <summary>
	/// Moves the bet a step up (1) or down (-1) the bets of the player's level, or to the top or bottom
	/// with max; 0 keeps the nearest bet not above the current one.
	/// </summary>
	private double AdjustBet(int direction, bool max)
	{
		User user = UserManager.Instance.User;
		double current = user.BetAmount;
		List<Bet> bets = Machine.GetBetsForLevel(user.Level.LevelNum);
		if (bets.Count == 0)
		{
			return current;
		}

		int index = 0;
		for (int i = 0; i < bets.Count; i++)
		{
			if (bets[i].BetAmount > current)
			{
				break;
			}
			index = i;
		}

		if (max)
		{
			index = direction < 0 ? 0 : bets.Count - 1;
		}
		else
		{
			index = Math.Max(0, Math.Min(bets.Count - 1, index + direction));
		}

		double bet = bets[index].BetAmount;
		user.BetAmount = bet;

		UI.CurrentSlotMachineUI.Bet = bet;
		UI.CurrentSlotMachineUI.UpdateBetButton(index < bets.Count - 1, index > 0);

		if (bet != current)
		{
			SlotsAudioManager.Instance.PlaySound(bet > current ? "Sound_BetAscending05" : "Sound_BetAscending01");
		}
		return bet;
	}

	private void UIAddBet()
	{
		if (!Spinning)
		{
			AdjustBet(1, false);
		}
	}

	private void UISubBet()
	{
		if (!Spinning)
		{
			AdjustBet(-1, false);
		}
	}

	private void UIMaxBet()
	{
		if (!Spinning)
		{
			AdjustBet(1, true);
		}
	}

	#endregion

	#region Spin

	private void UISpin_Down()
	{
		if (AutoSpinning)
		{
			// Pressing the spin button ends an auto spin
			AutoSpinning = false;
			UI.CurrentSlotMachineUI.SetSpinButtonState(Root.ButtonStateOverride ?? BaseMachineSpecificUI.SPIN_BUTTON_STATE_DEFAULT);
		}

		if (Spinning)
		{
			return;
		}

		SpinDown = true;
		LastSpinClick = Time.time;
		StartCoroutine(HoldSpin());
	}

	private void UISpin_Up()
	{
		if (Spinning && !AutoSpinning)
		{
			// Stop the reels quickly
			Queue.Skip();
			return;
		}

		SpinDown = false;
		if (!AutoSpinning)
		{
			TrySpin();
		}
	}

	/// <summary>
	/// Holding the spin button starts an auto spin
	/// </summary>
	private IEnumerator HoldSpin()
	{
		yield return new WaitForSeconds(1f);
		if (SpinDown && !Spinning && Time.time - LastSpinClick >= 0.9f)
		{
			AutoSpinning = true;
			TrySpin();
		}
	}

	private void TrySpin()
	{
		if (Spinning || Machine == null || !Queue.IsEmpty())
		{
			return;
		}

		User user = UserManager.Instance.User;
		double bet = user.BetAmount;
		double cost = bet * user.BetMultiplier;
		bool freeSpin = user.GetResource(SlotMachine.FreeSpinResource).Count > 0;
		double balance = string.IsNullOrEmpty(Config.BetResource) ? user.Credits : user.GetResource(Config.BetResource).Count;

		if (!freeSpin && balance < cost)
		{
			AutoSpinning = false;
			UI.CurrentSlotMachineUI.SetSpinButtonState(Root.ButtonStateOverride ?? BaseMachineSpecificUI.SPIN_BUTTON_STATE_DEFAULT);
			UI.DisplayOutOfCreditsDialog();
			StatsManager.Instance.LogEvent("outOfCredits",
				new Dictionary<string, object>() { { "level", user.Level.LevelNum.ToString() }, { "machine", Config.Name } },
				false, 0L, true, 0d);
			return;
		}

		// The wins of the last spin stop showing
		Queue.ClearBackgroundQueue();

		Spinning = true;
		UI.CurrentSlotMachineUI.ClearForSpin();

		double creditsBefore = user.Credits;
		UserManager.Instance.LastMachineSpunInSession = Config.Name;
		StatsManager.Instance.AppendHeartbeatStatsData("Outflow", Config.Name, cost);
		StatsManager.Instance.AppendHeartbeatStatsData("Spins", Config.Name, 1);

		LastSpinResult = new SpinInfo { Spin = Machine.Spin(bet, user, new SpinOptions()), IsPrimaryMachine = true };
		ChallengeManager.Instance.OnBet(bet);

		// Show what the spin cost; the wins are shown when the reels stop
		double paid = creditsBefore - user.Credits + LastSpinResult.Spin.GetCreditsAwarded();
		UI.CurrentSlotMachineUI.UpdateCredits(creditsBefore - paid, true, false);
		UI.CurrentSlotMachineUI.SetSpinButtonState(AutoSpinning ? BaseMachineSpecificUI.SPIN_BUTTON_STATE_AUTOSPIN : (Root.ButtonStateOverride ?? BaseMachineSpecificUI.SPIN_BUTTON_STATE_DEFAULT));

		Queue.Push(new HideWinsOperation(this));
		Queue.Append(new ShowBetButtonStateOperation(this, false));
		Queue.Push(new SpinAllReelsOperation(this, Config.SpinningSpeed, 0.25f));
		Queue.Push(new WaitOperation(Config.SpinTimeBeforeFirstStop));
		Queue.Push(new StopAllReelsOperation(this, Config.SpinTimeBetweenEachStop) { StopCurve = StopCurve });
		Queue.Push(new ShowWinsOperation(this));
		Queue.Append(new ShowPaylinesOperation(this, Config.Paylines) { CycleLines = true, CycleTimeSeconds = PaylineCycleSeconds });
		Queue.Push(new ShowBigWinOperation(this));
		Queue.Push(new ShowLevelUpOperation(this));
		Queue.Push(new UpdateExpOperation(this));
		Queue.Push(new SetSpinButtonStateOperation(this, Root.ButtonStateOverride));
		Queue.Append(new ShowBetButtonStateOperation(this, true));
		Queue.Push(new LambdaOperation(OnSpinComplete));
		Queue.Execute();
	}

	private void OnSpinComplete()
	{
		Spinning = false;

		Spin spin = LastSpinResult.Spin;
		ChallengeManager.Instance.OnSpinResult(spin, Config);

		double won = spin.GetCreditsAwarded();
		if (won > 0)
		{
			StatsManager.Instance.AppendHeartbeatStatsData("Inflow", Config.Name, won);
		}
		UserManager.Instance.Save(true);

		if (AutoSpinning)
		{
			UI.CurrentSlotMachineUI.SetSpinButtonState(BaseMachineSpecificUI.SPIN_BUTTON_STATE_AUTOSPIN);
			Invoke("AutoSpin", 1f);
		}
	}

	private void AutoSpin()
	{
		if (AutoSpinning)
		{
			TrySpin();
		}
	}

	#endregion

	private void UI_OnGotoLobby(object sender, EventArgs e)
	{
		if (Spinning)
		{
			return;
		}

		AutoSpinning = false;
		Application.LoadLevel("LobbyLoader");
	}

	private void UI_OnUIMenuClicked()
	{
		UI.OpenMenu("slotmachine");
	}
}
