/*
 * Starts a spin. Entering the state starts every reel, performs the spin on SlotMachine at once
 * and stores it in LastSpin, then spends the rest of EnterState on stats, resource-grant symbol
 * placement, sticky-symbol display, UI updates and picking a hype effect. The reels keep turning
 * until the entry timer fires TimerComplete, the spin button is pressed, or a reel is touched
 * while the StopIndividualReels experiment is 1; each path moves to HypeReelsGameState or
 * StopSpinningGameState. For single-line machines, PrespinSetup seeds an LCG before the spin and
 * PostSpinSetup stores the generator's last value, so the next spin continues the same sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

public class SpinningGameState : SlotsGameState
{

	private HypeManager HypeManager { get; set; }

    /// <summary>
    /// Set near the end of EnterState; when non-null, TimerComplete moves to HypeReelsGameState
    /// instead of StopSpinningGameState.
    /// </summary>
    private HypeEffect HypeMoment;

    /// <summary>
    /// Separates the spin on which free spins first appear (tagged FreeSpinAwarded) from later free
    /// spins (tagged FreeSpin); it is cleared once the FreeSpin count is zero or below, and as an
    /// instance field it starts false in every new SpinningGameState.
    /// </summary>
    private bool InFreeSpin = false;

	public override void EnterState()
	{
        HypeManager = new HypeManager();

        View.DragModeEnabled = false;

        GameLogic.LockSpinButton(0.2f);
        
        GameLogic.ToggleDoubleOrNothing(false);

        // Both handlers are removed again in ExitState.
        View.OnSpin += UIBridge_Spin;
        View.OnReelTouched += UIBridge_ReelTouched;

        // The first stop time is scaled by SpinSpeedModifier, e.g. 2.0 with a modifier of 0.5
        // schedules TimerComplete at 1.0.
        View.AddTimerEntry(SlotMachine.Config.SpinTimeBeforeFirstStop * GameLogic.SpinSpeedModifier, TimerComplete);
        View.StartSpinningAllReels();

        View.SpinningStarted();

        base.EnterState();

        // Credits shown on the panel during the spin are current credits minus the stake, e.g.
        // 1000 credits, bet 10 and multiplier 3 give 970; this is read before SlotMachine.Spin
        // runs.
        double initialCreditsForPanel = User.Credits - User.BetAmount * User.BetMultiplier;

        var melt = UserManager.Instance.User.BuffManager.GetValidActiveBuffs(SlotMachine.Config.Name, SlotMachine.Config.BetResource).Find(b => b is MeltingStickySymbolBuff) as MeltingStickySymbolBuff;
        // An active melting sticky buff that awards free spins and has turns left makes the panel
        // show User.Credits unchanged.
        if (melt != null && melt.AwardFreeSpins && melt.TurnsRemaining > 0)
            initialCreditsForPanel = User.Credits;

        // Auto spins are not counted as outflow.
        if (!(StateMachine is AutoSpinSlotsStateMachine))
            StatsManager.Instance.AppendHeartbeatStatsData("Outflow", SlotMachine.Config.Name, User.BetAmount * User.BetMultiplier);

        // A spin counts as a free spin while any FreeSpin resource remains, otherwise as a normal
        // spin.
        if (User.GetResource("FreeSpin").Count > 0)
            StatsManager.Instance.AppendHeartbeatStatsData("Freespins", SlotMachine.Config.Name, 1);
        else
            StatsManager.Instance.AppendHeartbeatStatsData("Spins", SlotMachine.Config.Name, 1);

        // start exp calc
        var oldExp = User.Exp;

		var retryCount = 0;
        // The retry count is 30 only for an auto spin with exactly one free spin left and no
        // winnings so far in the auto-spin run; every other spin passes 0.
        if (StateMachine is AutoSpinSlotsStateMachine &&
            User.GetResource("FreeSpin").Count == 1 &&
		    (StateMachine as AutoSpinSlotsStateMachine).TotalWinnings == 0)
            retryCount = 30;

	    var managed = SlotMachine.Config.IsManaged();
		var managedMode = (Engine.SlotMachine.ManagedMode)UserManager.Instance.GetExperiment("ManagedUpDown");
	    var options = new SpinOptions
	    {
	        LuckFactor = GameConfig.Instance.CalculateLuck(User, UserManager.Instance.GetExperiment("E3")),
			RetryCount = retryCount,
	        ExpMultiplier = UserManager.Instance.GetExpMultiplier(SlotMachine.Config.Name),
			ManagedMode = managed,
			Mode = managedMode,
	    };

	    // PrespinSetup must run before Spin so the spin can use the PRNG it places in options, and
	    // PostSpinSetup must run after it to store where that generator ended.
	    PrespinSetup(options);
		LastSpin = SlotMachine.Spin(User.BetAmount, User, options);
	    StatsManager.Instance.FTUESpin();
        PostSpinSetup(options);
        // Auto spins record a bet of 0 for the tournament while still recording the credits they
        // award.
        if (UILogic.CanShowTournamentUI(SlotMachine.Config.Name))
            User.RecordTournamentSpin(TournamentManger.GenerateTournamentName(), StateMachine is AutoSpinSlotsStateMachine ? 0 : LastSpin.BetAmount * User.BetMultiplier, LastSpin.GetCreditsAwarded());

        // Each ResourceGrant winning becomes one Resource named after its payout reward type, with
        // no count set; these are the symbols placed on the reels below.
        var jackpotWinnings = LastSpin.Result.Winnings.FindAll(w => w is ResourceGrant);
        var cashResources = new List<Resource>();
        
        foreach (var jackpotWinning in jackpotWinnings)
        {
            cashResources.Add(new Resource(){Name = jackpotWinning.Payout.RewardType});
        }

        string[] resourceTypes = { "Lightning", "Fire", "Water" };
        // The HighRollerResourceCollect event fires when any grant is Lightning, Fire or Water,
        // but each value is summed over all of the spin's winnings.
        var resourceWinningsArray = jackpotWinnings.Where(w => resourceTypes.Contains(w.Payout.RewardType)).ToArray();

        if(resourceWinningsArray.Length > 0)
        {
            var eventVariables = new Dictionary<string, object>
            {
              { "Lightning", ResourceEx.SumResource(LastSpin.AllWinnings(), "Lightning") },
              { "Fire", ResourceEx.SumResource(LastSpin.AllWinnings(), "Fire") },
              { "Water", ResourceEx.SumResource(LastSpin.AllWinnings(), "Water") },
            };
            StatsManager.Instance.LogEvent("HighRollerResourceCollect", eventVariables);
        }

        // Currently, we only support scenario when everything grant is winning in 1 spin, so size of cashResources will always be <= reelcount
        List<int> cashPosition = new List<int>();

        // create list of free positions
        List<int> positionList = new List<int>();

        for (var i = 0; i < SlotMachine.Config.ReelCount; i++)
            positionList.Add(i);

        System.Random r = new System.Random();

        // Each grant takes a random reel that is then removed from the free list, so no two grants
        // land on the same reel.
        for (var i = 0; i < cashResources.Count; i++)
        {
            int index = positionList[r.Next(positionList.Count)];
            cashPosition.Add(index);
            positionList.Remove(index);
        }
        
        List<List<Resource>> resourceList = new List<List<Resource>>();

        // initialize our list
        for (var i = 0; i < SlotMachine.Config.ReelCount; i++)
        {
            List<Resource> reelResource = new List<Resource>();

            // One slot per symbol in the reel's layout strip; null means no grant symbol at that
            // strip position.
            for (int j = 0; j < SlotMachine.Config.Layout[i].Count; j++)
            {
                reelResource.Add(null);
            }

            resourceList.Add(reelResource);
        }

        // the cash pickup should display in some random places in the visible region
        for (var i = 0; i < cashPosition.Count; i++)
        {
            int index = cashPosition[i];
            // our list contains (VisibleSymbol + 2) extra symbol, the jackpot should only pop up in the visible area (we can't request landing special instance outside the visible area as it will break result symbol counting stuff)
            int modPosition = (LastSpin.Result.FinalPositions[index] + r.Next(SlotMachine.Config.VisibleSymbolsPerReel)) % SlotMachine.Config.Layout[index].Count;
            resourceList[index][modPosition] = cashResources[i];
        }

        View.SetResourceGrantSymbols(resourceList);
        View.UpdateTeaseSwapSymbols();

	    // Sticky symbols are redrawn only on machines with a non-empty StickyPattern, and only
	    // MeltingStickySymbolBuff buffs are collected for the animation.
	    if (!string.IsNullOrEmpty(SlotMachine.Config.StickyPattern))
	    {
			List<StickySymbolBuff> stickies = new List<StickySymbolBuff>();
		    var activeBuffs = User.BuffManager.GetValidActiveBuffs(SlotMachine.Config.Name, SlotMachine.Config.BetResource);
		    foreach (Buff activeBuff in activeBuffs)
		    {
			    if (activeBuff is MeltingStickySymbolBuff)
			    {
				    stickies.Add(activeBuff as StickySymbolBuff);
			    }
		    }
		    if (stickies.Count > 0)
		    {
				View.DisplayAnimation(new UpdateStickySymbolsAnimation
			    {
				    Stickies = stickies
			    });
		    }
	    }

	    // SpinCount counts every spin, while bet count, bet sum, the challenge bet hook and the
	    // first-spin event count only spins not made by the auto-spin machine.
	    User.Stats.SpinCount++;
	    if (!(StateMachine is AutoSpinSlotsStateMachine))
	    {
		    User.Stats.BetCount++;
		    User.Stats.SumBets += User.BetAmount;
		    ChallengeManager.Instance.OnBet(User.BetAmount);
		    if (!User.Stats.HasSpunOnceThisSession)
		    {
			    // Log the first spin of this session for the purposes of funnel analysis
			    User.Stats.HasSpunOnceThisSession = true;
			    StatsManager.Instance.LogEvent("firstSpinClick",
				    new Dictionary<string, object>
				    {
					    { "playerLevel", User.Level.LevelNum.ToString()},
					    { "machine", SlotMachine.Config.Name},
					    { "betSize", User.BetAmount.ToString()},
				    },
				    false, 0L, true);
		    }
	    }

        // The exp bar moves to the old exp plus this spin's exp; the last argument is 0.0f when
        // exp doobers are disabled.
        GameLogic.UI.CurrentSlotMachineUI.UpdateExp(oldExp + LastSpin.Result.SpinExp, false, SlotMachine.Config.DisableExpDoobers ? 0.0f : 1.0f);

        if (GameLogic.CurrentSlotMachine.Config.GrantMachineXP)
		    GameLogic.UI.CurrentSlotMachineUI.UpdateMachineExp(View.GetMachineXP());

        if (StateMachine is AutoSpinSlotsStateMachine)
        {
            GameLogic.UI.CurrentSlotMachineUI.SetSpinButtonState("freespin", User.GetResource("FreeSpin").Count.ToString());
            GameLogic.UI.UpdateNotif(Convert.ToInt32(User.GetResource("FreeSpin").Count) + " Free Spins Left!");
        }
        else
        {
            // Manual spins reset the win display: the Classic UI flashes it unless a melting wild
            // is active, other UIs set it to 0, and credits show initialCreditsForPanel.
            GameLogic.UI.UpdateNotif("Playing " + SlotMachine.Config.Paylines.Count + " lines - Good Luck!");
            if (GameLogic.UI.CurrentSlotMachineUI.GetType() == "Classic")
            {
                if(!UserManager.Instance.User.BuffManager.HasActiveMeltingWild(SlotMachine.Config.Name, SlotMachine.Config.BetResource))
                {
                    GameLogic.UI.CurrentSlotMachineUI.FlashWin();
                }
            }
            else
            {
                GameLogic.UI.CurrentSlotMachineUI.UpdateWin(0, false, true);
            }
            GameLogic.UI.CurrentSlotMachineUI.UpdateCredits(initialCreditsForPanel, true);
        }

        if (LastSpin.Result.SpinExp > 0 && !SlotMachine.Config.DisableExpDoobers)
        {
            var numberOfDoobers = View.GetNumberOfDoobers(LastSpin.Result.SpinExp, LastSpin.BetAmount);
            GameLogic.UI.CurrentSlotMachineUI.SpinExp(numberOfDoobers);
        }
        // Per-machine spin counter, raised by 1 here and read back for the spin stats below.
        User.UpdateResource(new Resource()
        {
            Name = SlotMachine.Config.Name + "_SpinCount",
            Count = 1
        });

        HypeMoment = HypeManager.CreateHypeForSpinResults(LastSpin.Result, SlotMachine);

        List<string> statsResult = new List<string>();
        if (HypeMoment != null)
            statsResult.Add("Hype");
        if (LastSpin.Result.AnticipationResults.Symbols.Count != 0 || LastSpin.Result.AnticipationResults.SuperSymbols.Count != 0)
            statsResult.Add("Anticipation");
        // Example: FreeSpin goes from 0 to 5 on this spin, giving FreeSpinAwarded and setting
        // InFreeSpin; a later spin with 4 left gives FreeSpin; once it is back at 0 the flag
        // clears and no free-spin tag is added.
        if (User.GetResource("FreeSpin").Count > 0 && !InFreeSpin)
        {
            statsResult.Add("FreeSpinAwarded");
            InFreeSpin = true;
        }
        else if (User.GetResource("FreeSpin").Count > 0 && InFreeSpin)
        {
            statsResult.Add("FreeSpin");
        }
        else if (User.GetResource("FreeSpin").Count <= 0)
        {
            InFreeSpin = false;
        }
        if (User.GetResource("Bonus").Count > 0)
            statsResult.Add("Bonus");

        // Tags are joined with single spaces and no trailing space, e.g. "Hype Anticipation".
        string stringResult = string.Empty;
        var length = statsResult.Count;
        var count = 0;
        foreach (var result in statsResult)
        {
            stringResult += result;
            
            if (count < length - 1)
                 stringResult += " ";
            
            count++;
        }

        // CACHE SPIN DATA FOR HEARTBEAT STATS
        double totalWinnings = ResourceEx.SumResource(LastSpin.AllWinnings(), "Credits");

        // Example: 250 credits won on a bet of 50 give a multiplier of 5.
        double winMultiplier = totalWinnings / User.BetAmount;

        string itemsWon = string.Empty;

        DateTime UTCBaseTime = new System.DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
        // Whole seconds elapsed since UTCBaseTime, rounded.
        double secondsSinceEpoch = Math.Round((System.DateTime.UtcNow - UTCBaseTime).TotalSeconds);
        StatsManager.Instance.AppendSpinStatsData(User.Stats.SpinCount, User.GetResource(SlotMachine.Config.Name + "_SpinCount").Count, winMultiplier, stringResult, SlotMachine.Config.Name, itemsWon, secondsSinceEpoch, User.BetAmount);

    }

	public override void ExitState()
	{
	    View.OnSpin -= UIBridge_Spin;
	    View.OnReelTouched -= UIBridge_ReelTouched;
        base.ExitState();
    }

	/// <summary>
	/// The Active check makes a timer that fires after the state has been left do nothing.
	/// </summary>
	public void TimerComplete()
	{
		if (Active)
		{
		    if (HypeMoment != null)
		    {
                StateMachine.TransitionTo(new HypeReelsGameState(HypeMoment));
		    }
		    else
		    {
                StateMachine.TransitionTo(new StopSpinningGameState(null, false));
		    }
		}
	}

    /// <summary>
    /// Touching a reel stops only that reel, and only when the StopIndividualReels experiment is 1;
    /// otherwise the touch is ignored.
    /// </summary>
    private void UIBridge_ReelTouched(object sender, ReelTouchedEventArgs e)
    {
        if (UserManager.Instance.GetExperiment("StopIndividualReels") == 1)
        {
            StateMachine.TransitionTo(new StopSpinningGameState(new List<int>(){e.ReelIndex}, false));
        }
    }

	/// <summary>
	/// Pressing spin while the reels turn makes every reel an instant stop and marks the stop as
	/// made by the user.
	/// </summary>
	private void UIBridge_Spin(object sender, EventArgs e)
	{
	    List<int> instantStops = new List<int>(); 
	    for (int i = 0; i < SlotMachine.Config.ReelCount; i++)
	    {
	        instantStops.Add(i); 
	    }
		StateMachine.TransitionTo(new StopSpinningGameState(instantStops , true));
	}

    /// <summary>
    /// Only single-line machines get a PRNG. With zero tenure days and a non-empty seed list, the
    /// spin continues from LastSeed_ if stored, or else starts from a seed drawn at random from
    /// SeedConfig and stored as FTUESeed_. Otherwise, if no Seed_ entry exists, a new random seed
    /// is stored and used; if Seed_ exists, the spin continues from LastSeed_ when present, and
    /// with neither the PRNG stays null.
    /// </summary>
    private void PrespinSetup(SpinOptions spinOptions)
    {
        if (!(SlotMachine is SingleLineSlotMachine))
        {
            return;
        }

        var config = SlotMachine.Config as SingleLineSlotConfig;

        var lastSeedKey = "LastSeed_" + SlotMachine.Config.Name;
        var wasLastSeedPresent = User.Resources.ContainsKey(lastSeedKey);

        // The seed variant is chosen by the NewPRNG2 experiment before SeedConfig is read.
        config.SeedConfigVariants.SetVariant(UserManager.Instance.GetExperiment("NewPRNG2"));
        var seedConfig = config.SeedConfig;

        var tenure = (int)UserManager.Instance.GetPlayerTenureDays();
        if (tenure == 0 && seedConfig != null && seedConfig.Count > 0)
        {
            if (wasLastSeedPresent)
            {
                spinOptions.PRNG = new LCG((uint)User.GetResource(lastSeedKey).Count);
            }
            else
            {
                var rand = new System.Random();
                var randSeed = seedConfig[rand.Next(seedConfig.Count)];
                User.SetResource("FTUESeed_" + SlotMachine.Config.Name, randSeed);
                spinOptions.PRNG = new LCG(randSeed);
            }
        } 
        else
        {
            var alwaysPresent = User.Resources.ContainsKey("Seed_" + SlotMachine.Config.Name);
            if (!alwaysPresent)
            {
                int newSeed = (new System.Random()).Next();
                User.SetResource("Seed_" + SlotMachine.Config.Name, newSeed);
                spinOptions.PRNG = new LCG((uint)newSeed); 
                UnityEngine.Debug.Log("Created new seed: " + newSeed);
            }
            else if (wasLastSeedPresent)
            {
                spinOptions.PRNG = new LCG((uint)User.GetResource(lastSeedKey).Count);
            }
        }
    }

    /// <summary>
    /// Only when PrespinSetup set a PRNG, its last value is saved under LastSeed_ plus the machine
    /// name, which the next PrespinSetup reads to continue the sequence.
    /// </summary>
    private void PostSpinSetup(SpinOptions spinOptions)
    {
        if (spinOptions.PRNG == null)
        {
            return;
        }

        var nextSeed = spinOptions.PRNG.LastValue;
        var nextSeedKey = "LastSeed_" + SlotMachine.Config.Name;
        User.SetResource(nextSeedKey, nextSeed);
    }
}
