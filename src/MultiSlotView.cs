using Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// View class that connects UI events to 1+ MachineViews
/// </summary>
public class MultiSlotView : MonoBehaviour
{
    /// <summary>
    /// Links to the MachineView objects that show content for each view
    /// </summary>
    public List<SingleMachineView> MachineViews;
    /// <summary>
    /// Prefab to spawn when there are winning results
    /// </summary>
    public GameObject WinVFXPrefab;
    /// <summary>
    /// Prefab to spawn when there are big win results
    /// </summary>
    public GameObject BigWinVFXPrefab;
    /// <summary>
    /// Set of randomized spinning audio clips
    /// </summary>
    public AudioClip[] SpinSounds;

    /// <summary>
    /// Currently active win FX
    /// </summary>
    private List<GameObject> WinVFX = new List<GameObject>();
    /// <summary>
    /// RNG loaded from system, used to select sound clip to play on spin
    /// </summary>
    private System.Random Random = new System.Random();
    /// <summary>
    /// The sound index currently played when slamming the bet buttons
    /// </summary>
    private int BetSoundIndex;
    /// <summary>
    /// Whether or not to play the bet sounds
    /// </summary>
    private bool EnableSound;

    /// <summary>
    /// A reference to the UI logic that is in this level
    /// </summary>
    public UILogic UI { get; set; }
    /// <summary>
    /// Connection to the game logic that we should be using for these Slot Machine Views
    /// </summary>
    public MultiGameLogic GameLogic { get; set; }
    /// <summary>
    /// A reference to the UI logic for machine specific UI that is in this level
    /// </summary>
    private MultiMachineSpecificUI MachineUI { get; set; }
    /// <summary>
    /// The state of the current game
    /// </summary>
    private ViewState State { get; set; }
    /// <summary>
    /// when we clicked on the spin button
    /// </summary>
    private float LastSpinClick { get; set; }
    /// <summary>
    /// whether or not the spin button is currently down
    /// </summary>
    private bool SpinDown { get; set; }

    /// <summary>
    /// GameLogic must be assigned before this runs. The loader sets it right after instantiating
    /// this view, then waits a frame.
    /// </summary>
    void Start()
    {
        var slotMachines = GameLogic.Machines;
        int i = 0;

        // View i takes machine i. Null entries are skipped without consuming a machine, and extra
        // views are left without one.
        foreach (var machineView in MachineViews)
        {
            if (machineView == null)
            {
                continue;
            }

            if (i < slotMachines.Count)
            {
                machineView.Setup(slotMachines[i]);
            }
            i++;
        }

        UI = (UILogic)FindObjectOfType(typeof(UILogic));

        if (UI == null)
        {
            Debug.LogError("Failed to find UILogic in scene");
            return;
        }

        // This shows the sky through the center column
        UI.Camera.clearFlags = CameraClearFlags.Depth;

        // Bind the UI
        InitUI();

        // Start the state at idle
        State = ViewState.Idle;

        // Programatically set to the minimum bet (min info is not available before now)
        GameLogic.AdjustBet(0, 0, false);

        // enable sound after initializing bet
        EnableSound = true;
    }

    /// <summary>
    /// This must mirror every subscription made in InitUI, so add or remove handlers in both
    /// places.
    /// </summary>
    void OnDestroy()
    {
        // Unbind the UI
        GameLogic.OnBetChange -= OnBetChanged;
        UI.OnUISpin_Down -= UISpin_Down;
        UI.OnUISpin_Up -= UISpin_Up;
        UI.OnUIAddBet -= UIAddBet;
        UI.OnUISubBet -= UISubBet;
        UI.OnUIMaxBet -= UIMaxBet;
        UI.OnGotoLobby -= UI_OnGotoLobby;
        UI.OnUIMenuClicked -= UI_OnUIMenuClicked;
        UI.OnDisplayingHelp -= InfoButton_OnClick;

        if (MachineUI != null)
        {
            MachineUI.InfoButton.OnClick -= InfoButton_OnClick;
        }

        UI.DestroyMachineUI();

        GameLogic = null;
        MachineUI = null;
        MachineViews = null;
        UI = null;
    }

    /// <summary>
    /// Initialize the UI subscriptions
    /// </summary>
    private void InitUI()
    {
        // The first machine's config stands in for the whole set. It drives the shared UI, the
        // info dialog, spin timing and the stats names.
        var engineMachine = GameLogic.Machines[0];

        // HACK: Make Generic UI For Now
        engineMachine.Config.MachineUIType = "Multi";
        UI.InitMachineUI(engineMachine.Config);

        // This is null when the created UI is not a MultiMachineSpecificUI. In that case the info
        // button is never bound.
        MachineUI = UI.CurrentSlotMachineUI as MultiMachineSpecificUI;

        if (MachineUI != null)
        {
            MachineUI.InfoButton.OnClick += InfoButton_OnClick;
        }

        UI.TournamentWindow.gameObject.SetActive(false);
        UI.Camera.gameObject.SetActive(true);

        UI.CurrentSlotMachineUI.UpdateBetButton(false, false);
        UI.CurrentSlotMachineUI.SetHighRollerUIState(false);
        UI.UIAdjustmentsAllowed = true;
        UI.CurrentSlotMachineUI.ToggleDoubleOrNothing(false);
        UI.CurrentSlotMachineUI.ToggleWatchToEarn(false);
        UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, true, false);
        UI.CurrentSlotMachineUI.UpdateWin(0, false, true);
        UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, true, 1f);

        // Disable the bet button because it can't do anything in this machine
        var validBets = engineMachine.GetBetsForLevel(UserManager.Instance.User.Level.LevelNum + 10);

        // A single valid bet leaves nothing to adjust, so both bet buttons are disabled.
        if (validBets.Count == 1)
        {
            UI.CurrentSlotMachineUI.SetBetButtonStates(false);
        }
        else
        {
            UI.CurrentSlotMachineUI.SetBetButtonStates(true);
        }

        tk2dUIManager.Instance.UICamera = UI.Camera;

        GameLogic.OnBetChange += OnBetChanged;
        UI.OnUISpin_Down += this.UISpin_Down;
        UI.OnUISpin_Up += this.UISpin_Up;
        UI.OnUIAddBet += this.UIAddBet;
        UI.OnUISubBet += this.UISubBet;
        UI.OnUIMaxBet += this.UIMaxBet;
        UI.OnGotoLobby += UI_OnGotoLobby;
        UI.OnUIMenuClicked += UI_OnUIMenuClicked;
        UI.OnDisplayingHelp += InfoButton_OnClick;

        UI.ActivateUI();
    }

    private void UI_OnUIMenuClicked()
    {
        UI.OpenMenu("slotmachine");
    }

    private void InfoButton_OnClick()
    {
        var engineMachine = GameLogic.Machines[0];

        var dialog = UI.DialogManager.CreateDialog<IndividualMachineInfoDialog>("IndividualMachineInfoDialog");
        dialog.Init(engineMachine.Config);
        dialog.OnPlayClicked += individualMachineInfoDialog_OnPlayClicked;
        UI.DialogManager.Queue(dialog, false);
    }

    private void individualMachineInfoDialog_OnPlayClicked()
    {
        var engineMachine = GameLogic.Machines[0];

        StatsManager.Instance.QuickEvent("Machine_HelpClosed", false);
        UserManager.Instance.User.SetViewedHelpForMachine(engineMachine.Config.Name);
        UI.ActivateUI();
        UI.Modal = ModalMode.Off;
    }

    private void UI_OnGotoLobby(object sender, EventArgs e)
    {
        // Leaving for the lobby and changing bets are ignored unless the reels are idle.
        if (State != ViewState.Idle)
        {
            return;
        }

        Application.LoadLevel("LobbyLoader");
    }

    private void UIMaxBet()
    {
        if (State != ViewState.Idle)
        {
            return;
        }

        GameLogic.AdjustBet(1, 0, true);
    }

    private void UISubBet()
    {
        if (State != ViewState.Idle)
        {
            return;
        }

        GameLogic.AdjustBet(-1, 0, false);
    }

    private void UIAddBet()
    {
        if (State != ViewState.Idle)
        {
            return;
        }

        GameLogic.AdjustBet(1, 0, false);
    }

    /// <summary>
    /// UI bet fields update on every change, but sound is skipped until Start has applied the
    /// minimum bet.
    /// </summary>
    private void OnBetChanged(double previousBet, double newBet, bool canDecrease, bool canIncrease)
    {
        UI.CurrentSlotMachineUI.Bet = newBet;
        UI.CurrentSlotMachineUI.UpdateBetButton(canIncrease, canDecrease);

        if (!EnableSound) return;
     
        // The index steps up or down with the bet direction and is clamped to 1..5. Starting from
        // 0, the first increase or decrease gives clip 01, and an unchanged bet replays the
        // current clip.
        if(previousBet != newBet)
        {
            if (newBet > previousBet)
            {
                ++BetSoundIndex;
            }
            else
            {
                --BetSoundIndex;
            }
        }

        // enforce bounds
        if (BetSoundIndex < 1)
        {
            BetSoundIndex = 1;
        }
        else if (BetSoundIndex > 5)
        {
            BetSoundIndex = 5;
        }

        // Play bet sound if we can
        var sound = Resources.Load<AudioClip>("Audio/" + "Sound_BetAscending0" + BetSoundIndex);
        if (sound != null)
        {
            SlotsAudioManager.Instance.Play(sound, 1f, 0.0f, -1f);
        }
    }

    /// <summary>
    /// Any press cancels auto-spin. A press while reels move does nothing more, and a press while
    /// idle starts the hold timer.
    /// </summary>
    private void UISpin_Down()
    {
        if (GameLogic.AutoSpinning)
        {
            // Cancle Auto-Spin by ending down (UX per design)
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");
        }

        GameLogic.AutoSpinning = false;

        // If we are already spinning, return (UX per design)
        if (State != ViewState.Idle)
        {
            return;
        }

        SpinDown = true;
        LastSpinClick = Time.time;
        StartCoroutine(HoldSpin());
    }

    /// <summary>
    /// A release mid-spin requests a quick stop. Otherwise a release spins, unless HoldSpin already
    /// started auto-spin during this press.
    /// </summary>
    private void UISpin_Up()
    {
        // Allow cancel of Auto Spin on UISpin_Down
        if (State != ViewState.Idle && !GameLogic.AutoSpinning)
        {
            QuickStop();
        }
        else
        {
            SpinDown = false;
            // HACK - BACKWARDS COMPATIBILITY: check for AutoSpinning so that we do not easily break the preexisting interaction
            if (!GameLogic.AutoSpinning)
            {
                UISpin();
            }
        }
    }

    /// <summary>
    /// This waits 1 s, then starts auto-spin if the button is still down. A newer press resets
    /// LastSpinClick, so a timer left from an earlier press fails the 0.9 s check.
    /// </summary>
    private IEnumerator HoldSpin()
    {
        yield return new WaitForSeconds(1.0f);
        if (SpinDown && Time.time - LastSpinClick >= 0.9)
        {
            GameLogic.AutoSpinning = true;
            UISpin();
        }
        yield return null;
    }

    /// <summary>
    /// When a spin is not allowed, the out-of-credits dialog is shown and the state stays Idle.
    /// </summary>
    private void UISpin()
    {
        UI.CurrentSlotMachineUI.ClearForSpin();

        // Attempt to spin
        if (!GameLogic.CanSpin())
        {
            UI.DisplayOutOfCreditsDialog();
            // NOTE: using slotmachine name first machine as MachineName for now
            StatsManager.Instance.LogEvent("outOfCredits",
                new Dictionary<string, object>() { { "level", UserManager.Instance.User.Level.LevelNum.ToString() }, { "machine", UserManager.Instance.LastMachineSpunInSession } },
                false, 0L, true, 0d);
            return;
        }

        var user = UserManager.Instance.User;
        var creditsBefore = user.Credits;
        // The outflow is the user's bet times the machine count. For example, a bet of 100 across
        // 4 machines logs and deducts 400.
        var spinBet = user.BetAmount * GameLogic.Machines.Count;
        var spinMachine = GameLogic.Machines[0].Config.Name;

        // append spin stat data
        StatsManager.Instance.AppendHeartbeatStatsData("Outflow", spinMachine, spinBet);
        StatsManager.Instance.AppendHeartbeatStatsData("Spins", spinMachine, 1);

        if (!user.Stats.HasSpunOnceThisSession)
        {
            user.Stats.HasSpunOnceThisSession = true;
            StatsManager.Instance.LogEvent("firstSpinClick", new Dictionary<string, object>() {
                                                { "playerLevel", user.Level.LevelNum.ToString() },
                                                { "machine", this.name },
                                                { "betSize", spinBet.ToString() } },
                                            false, 0L, true, 0d);
        }

        // Do the result fetch calculations up front -- this is for reality, not lies
        var spinResults = GameLogic.Spin();

        UI.CurrentSlotMachineUI.HideGreenProgressiveToaster();
        UI.CurrentSlotMachineUI.HideRedProgressiveToaster();
        UI.CurrentSlotMachineUI.UpdateExp(UserManager.Instance.User.Exp, false, 1);
        // The display shows the deducted balance now. The real balance, including wins, is shown
        // when OnSpinning finishes.
        UI.CurrentSlotMachineUI.UpdateCredits(creditsBefore - spinBet, true, false);

        // Begin the spin
        if (GameLogic.AutoSpinning)
        {
            UI.CurrentSlotMachineUI.SetSpinButtonState("autospin");
        }
        else
        {
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");
        }

        // Play Spin Sound
        PlaySpinSound();

        // Start Spin on the MachineView
        foreach (var machineView in MachineViews)
        {
            machineView.ResetEverything();
            machineView.StartSpinning();
        }

        // Destroy existing winnings
        if (WinVFX.Count > 0)
        {
            // Win effects from the previous spin live until the next spin starts.
            foreach (var vfx in WinVFX)
            {
                Destroy(vfx);
            }
            WinVFX.Clear();
        }

        UI.CurrentSlotMachineUI.FlashWin();

        // Await result calculation, since it's finished
        State = ViewState.Spinning;

        // State is already Spinning here, which OnSpinning's wait loop depends on.
        StartCoroutine(OnSpinning(spinResults));
    }

    private IEnumerator OnSpinning(List<Spin> spinResults)
    {
	    // Kick off spinning context (when you release the spin button)
		// Kick off all reels at full speed, ensure at least 1 full rev on full speed,
        // wait for each result to be calculated (already done but could be shown as an idiom of the future),  
        // Unlock stop buttons 

        // For now this is hardcoded for all slot machines
        // Keep in mind that all SlotMachine graphics for the same SlotMachine will keep in sync on time
        var firstMachineConfig = GameLogic.Machines[0].Config;
        var spinTime = firstMachineConfig.SpinTimeBeforeFirstStop;
        var reelStopTime = firstMachineConfig.SpinTimeBetweenEachStop;
        
        // Spin at full speed for at least the SpinTimeBeforeFirstStop 
        // UNLESS in QuickStopping state from user tapping (which is  set before we get here)
        var endTime = DateTime.Now + TimeSpan.FromSeconds(spinTime);
        // The loop ends early when QuickStop changes the state away from Spinning.
        while (State == ViewState.Spinning && DateTime.Now < endTime)
        {
            yield return null;
        }

        // Move into stopping state if not already quick stopping
        if (State == ViewState.Spinning)
        {
            // A quick stop keeps QuickStopping. Only Stopping waits between reels, so a quick stop
            // lands every reel in the same frame.
            State = ViewState.Stopping;
        }

        double creditWinnings = 0;
        int machineIndexWithBiggestWin = 0;
        double biggestWinForMachine = 0;
        for (int i = 0; i < MachineViews.Count; i++)
        {
            var machineView = MachineViews[i];
            // spinResults[i] belongs to MachineViews[i], and FinalPositions[j] to reel j. Both
            // lists must be at least as long as the views they are indexed by.
            var spinResult = spinResults[i].Result;
            var stopPositions = spinResult.FinalPositions;
            var anticipationSymbols = spinResult.AnticipationResults.Reels;

            // Stop all the reels (and generate artwork)
            for (int j = 0; j < machineView.Reels.Count; j++)
            {
                var reel = machineView.Reels[j];
                reel.CompleteSpinAt(stopPositions[j], false, anticipationSymbols);

                if (State == ViewState.Stopping)
                {
                    // Each reel waits a third of the configured stop time. For example, 0.6 s
                    // between stops gives 0.2 s per reel.
                    yield return new WaitForSeconds(reelStopTime / 3);
                }
            }

            var winnings = spinResults[i].AllWinnings();

            if (winnings.Count > 0)
            {
                double winAmount = 0;
                // Run Payouts/Bonuses/etc - same code as the SingleSlotMachine graphic
                foreach (var win in winnings)
                {
                    // Only wins named "Credits" count toward credit totals and the win sound.
                    if (win.Name == "Credits")
                    {
                        winAmount += win.Count;
                    }
                }

                creditWinnings += winAmount;

                // The comparison is strict, so on a tie the earliest machine keeps the win sound.
                if(winAmount > biggestWinForMachine)
                {
                    biggestWinForMachine = winAmount;
                    machineIndexWithBiggestWin = i;
                }
            }
        }

        yield return new WaitForSeconds(.5f);

        int largestWinMultiplier = 0;
        for (int i = 0; i < MachineViews.Count; i++)
        {
            var machineView = MachineViews[i];

            var winnings = spinResults[i].AllWinnings();

            if (winnings.Count == 0)
            {
                // Machines that did not win are dimmed, while winners get effects and focused
                // centre symbols.
                machineView.DimEverything();
            }
            else
            {
                double winAmount = 0;

                foreach (var win in winnings)
                {
                    if (win.Name == "Credits")
                    {
                        winAmount += win.Count;
                    }
                }

                // The multiplier is truncated. For example, winning 250 on a bet of 100 gives 2,
                // and a win below the bet gives 0, which is compared against BigWinThreshold.
                var winMultiplier = (int)(winAmount / spinResults[i].BetAmount);

                // Spawn VFX
                var big = winMultiplier >= machineView.Machine.Config.BigWinThreshold;
                SpawnWinVFX(big, machineView);

                if (winMultiplier > largestWinMultiplier)
                {
                    largestWinMultiplier = winMultiplier;
                }

                // Focus up
                machineView.FocusCenterlineSymbols();
            }

            // Every machine's result is reported, whether it won or not.
            ChallengeManager.Instance.OnSpinResult(spinResults[i], machineView.Machine.Config);
        }

        // Stat logging
        var machineName = GameLogic.Machines[0].Config.Name;
        var user = UserManager.Instance.User;

        if (creditWinnings > 0)
        {
            StatsManager.Instance.AppendHeartbeatStatsData("Inflow", machineName, creditWinnings);
        }
        
        var epochStart = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        var timestamp = Math.Round((DateTime.UtcNow - epochStart).TotalSeconds);

        // NOTE: Log Event with just multiplier instead of winnings because this is a multi-machine
        var resourceActivitiesString = string.Empty;

        StatsManager.Instance.AppendSpinStatsData(user.Stats.SpinCount, user.GetResource(machineName + "_SpinCount").Count, largestWinMultiplier, 
                                        resourceActivitiesString, machineName, 
                                        string.Empty, timestamp, user.BetAmount);

        // check to see if the user should be prompted to Rate our app
        if (UI.TryRateAppFlow(largestWinMultiplier))
        {
            // The rate prompt ends auto-spin so spins do not continue behind it.
            GameLogic.AutoSpinning = false;
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");
        }

        // Set credits in UI
        if (creditWinnings > 0)
        {
            UI.CurrentSlotMachineUI.UpdateWin(creditWinnings, false, false);
        }

        // Show win sound
        if (biggestWinForMachine > 0)
        {
            // The win sound comes from the machine with the biggest credit win, judged against the
            // user's bet.
            var winSoundName = GameLogic.Machines[machineIndexWithBiggestWin].Config.GetWinSound(biggestWinForMachine, UserManager.Instance.User.BetAmount);

            if (!string.IsNullOrEmpty(winSoundName))
            {
                SlotsAudioManager.Instance.PlaySound(winSoundName, GameLogic.MultiMachineConfig.Name);
            }
        }

        // This shows the real balance, which now includes any winnings.
        UI.CurrentSlotMachineUI.UpdateCredits(UserManager.Instance.User.Credits, false, true);

        // Back to idle
        State = ViewState.Idle;

        // Check whether or not the UserLevel has changed
        var didLevelUp = user.CheckLevelUp();

        // A level-up ends auto-spin before the level-up dialog is queued.
        if (didLevelUp)
        {
            StatsManager.Instance.LogEvent("levelUp", new Dictionary<string, object>() { 
                                                        { "level", user.Level.LevelNum.ToString() } }, 
                                              true, 0L, true, 0d
                                        );

            StatsManager.Instance.Milestone("level_" + user.Level.LevelNum);

            if (user.Level.CreditGrant > 0)
            {
                StatsManager.Instance.AppendHeartbeatStatsData("Inflow", "levelUp", user.Level.CreditGrant);

                // no need to update coin display as it is about to run full screen dialog
            }

            // Switch to default spin button
            GameLogic.AutoSpinning = false;
            UI.CurrentSlotMachineUI.SetSpinButtonState("default");

            UI.ShowLevelUpDialog(user.Level);

            // handle level up sales
            var activeSale = SaleManager.Instance.ActiveSale;

            if (activeSale != null)
            {

                if (UI.CurrentSlotMachineUI.SaleHUDButtonText != null)
                {
                    UI.CurrentSlotMachineUI.SaleHUDButtonText.text = string.Format("{0:p0}", activeSale.PercentageDiscount);
                }

                if (UI.CurrentSlotMachineUI.SaleHUDButton != null)
                {
                    UI.CurrentSlotMachineUI.SaleHUDButton.gameObject.SetActive(!(SaleManager.Instance.ActiveSale == null));
                }

                // The level-up sale dialog is shown at most once while HasSeenLevelupSale stays
                // set.
                if (!UserManager.Instance.HasSeenLevelupSale)
                {
                    UI.ShowSaleDialog();

                    UserManager.Instance.HasSeenLevelupSale = true;
                }

            }

        }

        var challenge = ChallengeManager.Instance.ActiveChallenge;
        if (challenge != null && ChallengeManager.Instance.IsCompleted(challenge))
        {
            var challengeDialog = UI.DialogManager.CreateAndQueueDialog<TimedChallengeDialog>("TimedChallengeDialog", false);
            challengeDialog.Init(challenge, "completion");
        }

        // if are still auto-spinning then spin again
        if (GameLogic.AutoSpinning)
        {
            // Allow the queue to process any dialogs; delaying the respin
            Invoke("TrySpin", 1f);
        }
    }

    /// <summary>
    /// Attempt to spin while in an idle state
    /// </summary>
    private void TrySpin()
    {
        // This is called by name through Invoke in OnSpinning, so renaming it breaks the respin.
        // The state check drops the respin if a spin started during the delay.
        if (State == ViewState.Idle)
        {
            UISpin();
        }
    }

    /// <summary>
    /// Spawn the appropriate WinFX if we have some, and attach them to the currenly focused machine (centered)
    /// </summary>
    /// <param name="big">whether or not this is a big win</param>
    private void SpawnWinVFX(bool big, SingleMachineView machineView)
    {
        GameObject VFXAsset = null;

        // A big win falls back to the normal prefab when no big-win prefab is set. With neither
        // prefab set, nothing spawns.
        if (big && BigWinVFXPrefab != null)
        {
            VFXAsset = Instantiate(BigWinVFXPrefab) as GameObject;
        }
        else if (WinVFXPrefab != null)
        {
            VFXAsset = Instantiate(WinVFXPrefab) as GameObject;
        }

        if (VFXAsset != null)
        {
            // The effect is centred on the machine and destroyed at the start of the next spin.
            VFXAsset.transform.parent = machineView.transform;
            VFXAsset.transform.localPosition = Vector3.zero;
            WinVFX.Add(VFXAsset);
        }
    }

    private void PlaySpinSound()
    {
        if (SpinSounds == null || SpinSounds.Length == 0)
        {
            return;
        }

        // Next returns a value from 0 to Length - 1.
        var soundIndex = Random.Next(SpinSounds.Length);

        SlotsAudioManager.Instance.Play(SpinSounds[soundIndex], 1f, 0.0f, -1f);
    }

    /// <summary>
    /// Call this to quick stop reels
    /// </summary>
    private void QuickStop()
    {
        SlotsAudioManager.Instance.Stop();
        // OnSpinning reads this state to skip its waits.
        State = ViewState.QuickStopping;
    }

    /// <summary>
    /// The view mode for different context
    /// </summary>
    public enum ViewState
    {
        Idle,

        // Happens when you start a spin
        Spinning,

        // Particular state, requested midspin when you release the spin button
        Stopping,

        // Particular state, happens during a quick stop
        QuickStopping
    }
}
