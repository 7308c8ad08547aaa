/*
 * Plain data objects that describe queued slot animations. Each subclass constructor starts from
 * the SlotAnimation defaults, then overrides Duration, UILockTime, CanLoop, Mandatory or
 * BlockSecondaryUI and stores the payload it needs, such as winning lines, stickies or reel
 * shifts. Most durations are fixed constants; some are derived from inputs such as the big-win
 * type, replay counts, swap targets or shift amounts. The classes hold timing flags and data but
 * contain no playback logic.
 */
using Engine;
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base Animation state.
/// </summary>
public class SlotAnimation
{
    /// <summary>
    /// Creates, zeroes, initialized fields.
    /// </summary>
    public SlotAnimation()
    {
        // The base constructor runs before every subclass constructor, so these are the values a
        // subclass gets for anything it leaves untouched. CanLoop starts true, and
        // WinningLineAnimation, WinningScatterAnimation and BonusSymbolTriggeredAnimation keep it
        // that way.
        RanOnce = false;
        Mandatory = false;
        BlockSecondaryUI = false;
        CanLoop = true;

        Duration = 0.0f;
        Notif = null;

        UILockTime = 0.0f;
    }

    /// <summary>
    /// True if animation was already triggered once.
    /// </summary>
    public bool RanOnce { get; set; }

    /// <summary>
    /// Can animation run multiple times ( should go in loop ).
    /// </summary>
    public bool CanLoop { get; set; }

    /// <summary>
    /// Should it run when animations are turned off,
    /// </summary>
    public bool Mandatory { get; set; }

    /// <summary>
    /// Among the classes in this file, only ReplaySpinAnimation sets this to true.
    /// </summary>
    public bool BlockSecondaryUI { get; set; }

    /// <summary>
    /// Duration of the animation in seconds
    /// </summary>
    public float Duration { get; set; }

    /// <summary>
    /// Message text. Only WinningLineAnimation and WinningScatterAnimation fill it; every other
    /// class here leaves it null.
    /// </summary>
    public string Notif { get; set; }

    /// <summary>
    /// is 0 if UI not locked, returns time in seconds when UI is locked
    /// </summary>
    public float UILockTime { get; set; }
}

/// <summary>
/// WinningLineAnimation is a state used to animate winning lines
/// </summary>
public class WinningLineAnimation : SlotAnimation
{
    #region State management

    /// <summary>
    /// Initialize and set up animation strategy
    /// </summary>
    public WinningLineAnimation(WinningLine line, double betAmount, User user)
    {
        // Line must be assigned first because both Reward and Notif read Line.Payout. The line's
        // own Multiplier is passed to the scaling, while the scatter version always passes 1.
        Line = line;

        // Fetch reward from winning payout
        Reward = Line.Payout.GetScaledPayout(betAmount, user, line.Multiplier).Count;

        // Set up notification in format
        // 3 x Symbol pays 400
        Notif = Line.Payout.Count + " x " + Line.Payout.Symbol.Name + " pays " + Reward + "!";

        // Animation duration is 1.5s
        Duration = 1.5f;

    }
    #endregion

    #region Properties

    /// <summary>
    /// Win line data object
    /// </summary>
    public WinningLine Line { get; set; }

    /// <summary>
    /// Amount of credits awarded to the player for winng this line.
    /// </summary>
    public double Reward { get; set; }

    #endregion
}

/// <summary>
/// WinningLinesAnimation is a state used to animate winning lines
/// </summary>
public class AllWinningLinesAnimations : SlotAnimation
{
    #region State management

    /// <summary>
    /// Starts at 2 s with no looping and no UI lock, then chooses timing from the big-win type. For
    /// big wins, Duration and UILockTime are set equal, so the UI stays locked for the whole
    /// animation.
    /// </summary>
    public AllWinningLinesAnimations(List<WinningLine> lines, List<WinningScatter> scatters, double totalWinnings, bool deltas, 
        BigWinType bigWin, string winSound, bool quickBigWinAnimation)
    {
        Reward = totalWinnings;
        WinSound = winSound;
        Lines = lines;
        Scatters = scatters;
        Duration = 2.0f;
        Deltas = deltas;
        CanLoop = false;
        this.BigWin = bigWin;
        QuickBigWinAnimation = quickBigWinAnimation;

        // FiveOfAKind is checked on its own, so the quick flag below still overrides it:
        // FiveOfAKind with QuickBigWinAnimation ends at Duration 2 and UILockTime 0.5.
        if (this.BigWin == BigWinType.FiveOfAKind)
        {
            float duration = 4.0f;
            Duration = duration;
            UILockTime = duration;
        }
        // The quick flag takes precedence over BigWin, MegaWin and EpicWin. For example, MegaWin
        // with the quick flag set gives 2 s instead of 6 s and locks the UI for only 0.5 s.
        // Big-win values not listed keep the 2 s Duration and a zero UILockTime.
        if (QuickBigWinAnimation)
        {
            Duration = 2.0f;
            UILockTime = 0.5f;
        }
        else if (bigWin == BigWinType.BigWin)
        {
            float duration = 4.0f;
            Duration = duration;
            UILockTime = duration;
        }
        else if (this.BigWin == BigWinType.MegaWin)
        {
            float duration = 6.0f;
            Duration = duration;
            UILockTime = duration;
        }
        else if (this.BigWin == BigWinType.EpicWin)
        {
            // EpicWin gets the longest timing in this class, 7.68 s for both Duration and
            // UILockTime.
            float duration = 7.68f;

            Duration = duration;
            UILockTime = duration;
        }
    }

    /// <summary>
    /// Reward holds the totalWinnings passed in; it is not recomputed from Lines or Scatters.
    /// </summary>
    public List<WinningLine> Lines { get; set; }
    public List<WinningScatter> Scatters { get; set; }
    public double Reward { get; set; }
    public bool Deltas { get; set; }
    public BigWinType BigWin { get; set; }
    public string WinSound { get; set; }
    public bool QuickBigWinAnimation { get; set; }

    #endregion
}

/// <summary>
/// WinningScatterAnimation is a state used to animate winning scatters
/// </summary>
public class WinningScatterAnimation : SlotAnimation
{
    #region State management

    /// <summary>
    /// Initialize and set up animation strategy
    /// </summary>
    public WinningScatterAnimation(WinningScatter scatter, double betAmount, User user)
    {
        // Scaling uses a fixed multiplier of 1, so unlike WinningLineAnimation, no per-win
        // multiplier affects Reward or the Notif text.
        Scatter = scatter;

        // Fetch reward from winning payout
        Reward = Scatter.Payout.GetScaledPayout(betAmount, user, 1).Count;

        // Set up notification in format
        // 3 x Symbol pays 400
        Notif = Scatter.Payout.Count + " x " + Scatter.Payout.Symbol.Name + " pays " + Reward + "!";

        // Animation duration is 1.5s
        Duration = 1.5f;

    }
    #endregion

    #region Properties

    /// <summary>
    /// Win scatter data object
    /// </summary>
    public WinningScatter Scatter { get; set; }

    /// <summary>
    /// Amount of credits awarded to the player for winng this scatter.
    /// </summary>
    public double Reward { get; set; }

    #endregion
}

/// <summary>
/// Keeps the default CanLoop of true and sets no UILockTime, so it runs for 3 s without locking the
/// UI.
/// </summary>
public class BonusSymbolTriggeredAnimation : SlotAnimation
{
    #region Initializers
    public BonusSymbolTriggeredAnimation(Symbol symbol)
    {
        Symbol = symbol;
        Duration = 3.0f;
    }
    #endregion

    #region Properties
    public Symbol Symbol { get; set; }
    #endregion
}

public class BonusFragmentGrantedAnimation : SlotAnimation
{
    #region Initializers
    /// <summary>
    /// Mandatory, and locks the UI for the whole caller-given duration.
    /// BonusFragmentTradeAnimation, by contrast, locks for only 0.5 s and keeps Mandatory false.
    /// </summary>
    public BonusFragmentGrantedAnimation(float duration)
    {
        CanLoop = false;
        Duration = duration;
        Mandatory = true;
        UILockTime = duration;
    }
    #endregion
}

public class BonusFragmentTradeAnimation : SlotAnimation
{
    #region Initializers
    public BonusFragmentTradeAnimation(float duration)
    {
        CanLoop = false;
        Duration = duration;
        UILockTime = 0.5f;
    }
    #endregion
}

public class BonusFragmentResetAnimation : SlotAnimation
{
    #region Initializers
    /// <summary>
    /// Same timing rules as BonusFragmentGrantedAnimation: Mandatory, non-looping, with the UI
    /// locked for the full duration.
    /// </summary>
    public BonusFragmentResetAnimation(float duration)
    {
        Duration = duration;
        CanLoop = false;
        Mandatory = true;
        UILockTime = duration;
    }
    #endregion
}

public class BonusFragmentGrantExpAnimation : SlotAnimation
{
    #region Initializers
    /// <summary>
    /// Leaves Duration at 0 while locking the UI for 0.5 s. The constructor does not set Winning,
    /// Count, FromBetAmount or TriggerExpBar.
    /// </summary>
    public BonusFragmentGrantExpAnimation()
    {
        CanLoop = false;
        UILockTime = 0.5f;
    }
    #endregion

    #region Properties
    public Winning Winning { get; set; }
    public double Count { get; set; }
    public double FromBetAmount { get; set; }
    public bool TriggerExpBar { get; set; }
    #endregion
}

public class SpinExpGrantAnimation : SlotAnimation
{
    #region Initializers
    /// <summary>
    /// Only turns looping off; Duration and UILockTime stay at 0.
    /// </summary>
    public SpinExpGrantAnimation()
    {
        CanLoop = false;
    }
    #endregion
}

public class ExpGrantAnimation : SlotAnimation
{
    #region Initializers
    /// <summary>
    /// Same 0 s duration and 0.5 s lock as BonusFragmentGrantExpAnimation, plus a DoubleExp flag.
    /// The constructor leaves all payload properties unset.
    /// </summary>
    public ExpGrantAnimation()
    {
        CanLoop = false;
        UILockTime = 0.5f;
    }
    #endregion

    #region Properties
    public WinningIndependantScatter Item { get; set; }
    public double Count { get; set; }
    public double FromBetAmount { get; set; }
    public bool TriggerExpBar { get; set; }
    public bool DoubleExp { get; set; }
    #endregion
}

public class ShowStaticDialogAnimation : SlotAnimation
{
    #region Initializers
    /// <summary>
    /// Has a fixed 3 s Duration with the UI locked throughout. This differs from the level-up,
    /// sale, achievement and high-roller dialog animations, which set Duration to -1.
    /// </summary>
    public ShowStaticDialogAnimation(string name)
    {
        DialogName = name;
        CanLoop = false;
        Duration = 3.0f;
        UILockTime = 3.0f;
    }
    #endregion

    #region Properties
    public string DialogName { get; set; }
    #endregion
}

public class ShowLevelUpDialogAnimation : SlotAnimation
{
    #region Initializers
    /// <summary>
    /// The -1 Duration is not a time in seconds. The same value appears on the sale, machine
    /// level-up, high-roller, achievement and blocking-dialog classes. No UILockTime is set.
    /// </summary>
    public ShowLevelUpDialogAnimation()
    {
        CanLoop = false;
        Duration = -1.0f;
    }
    #endregion

    #region Properties
    public Level Level { get; set; }
    public bool HasNewBet { get; set; }
    public double NewBet { get; set; }
    #endregion
}

public class ShowSaleDialogAnimation : SlotAnimation
{
    #region Initializers
    public ShowSaleDialogAnimation()
    {
        CanLoop = false;
        Duration = -1.0f;
    }
    #endregion
}

public class ShowMachineLevelUpDialogAnimation : SlotAnimation
{
    #region Initializers
    public ShowMachineLevelUpDialogAnimation()
    {
        // Combines Mandatory with the -1 Duration. The doober variant below instead runs a fixed 1
        // s and is not Mandatory.
        Duration = -1.0f;
        Mandatory = true;
        CanLoop = false;
    }
    #endregion

    #region Properties
    public string MachineName { get; set; }
    public MachineLevelUp LevelUp { get; set; }
    public int Rarity { get; set; }
    #endregion
}

public class ShowMachineLevelUpDooberAnimation : SlotAnimation
{
    #region Initializers
    public ShowMachineLevelUpDooberAnimation()
    {
        Duration = 1.0f;
        Mandatory = false;
        CanLoop = false;
    }
    #endregion

    #region Properties
    public MachineLevelUp LevelUp { get; set; }
    #endregion
}

public class ShowHighRollerUnlockAnimation : SlotAnimation
{
    #region Initializers
    public ShowHighRollerUnlockAnimation()
    {
        Duration = -1.0f;
        Mandatory = true;
        CanLoop = false;
    }
    #endregion

    #region Properties
    public HighRollerConfig Config { get; set; }
    #endregion
}

public class ShowAchievementCompletedAnimation : SlotAnimation
{
    #region Initializers
    public ShowAchievementCompletedAnimation()
    {
        Duration = -1.0f;
        Mandatory = true;
        CanLoop = false;
    }
    #endregion

    #region Properties
    public Engine.Config.Achievement Achievement { get; set; }
    #endregion
}

public class ShowAchievementTierCompletedAnimation : SlotAnimation
{
    #region Initializers
    public ShowAchievementTierCompletedAnimation()
    {
        Duration = -1.0f;
        Mandatory = true;
        CanLoop = false;
    }
    #endregion

    #region Properties
    public Engine.Config.AchievementGroupReward AchievementReward { get; set; }
    #endregion
}

public class WaitForBlockingDialog : SlotAnimation
{
    #region Initializers
    public WaitForBlockingDialog()
    {
        // Also uses the -1 Duration with no UI lock, and carries no payload.
        CanLoop = false;
        Duration = -1.0f;
    }
    #endregion
}

public class ShowFreeSpinSummaryDialogAnimation : SlotAnimation
{
    #region

    public ShowFreeSpinSummaryDialogAnimation()
    {
        // Fixed 2 s with no lock. The constructor does not set TotalWinnings.
        CanLoop = false;
        Duration = 2.0f;
    }

    #endregion

    #region Properties

    public double TotalWinnings { get; set; }

    #endregion
}

public class SpacerAnimation : SlotAnimation
{
    #region Initializers
    public SpacerAnimation(float time)
    {
        // Runs for the caller's time without locking the UI, the same as DelayAnimation with
        // lockUI set to false.
        CanLoop = false;
        Duration = time;

    }
    #endregion
}

public class DoubleExpBannerAnimation : SlotAnimation
{

    #region
    public DoubleExpBannerAnimation()
    {
        CanLoop = false;
        Duration = 1.5f;

    }
    #endregion
}

public class ApplyStickySymbolsAnimation : SlotAnimation
{
    #region 
    /// <summary>
    /// Stickies starts null because the constructor does not create the list. The Apply and Update
    /// variants run 1 s with a 1 s lock; all three sticky classes are Mandatory.
    /// </summary>
    public List<StickySymbolBuff> Stickies;
    public ApplyStickySymbolsAnimation()
    {
        CanLoop = false;
        Mandatory = true;
        Duration = 1.0f;
        UILockTime = 1.0f;
    }
    #endregion
}

public class LockStickySymbolsAnimation : SlotAnimation
{
    #region
    public List<StickySymbolBuff> Stickies;
    public LockStickySymbolsAnimation()
    {
        CanLoop = false;
        Mandatory = true;
        // Zero Duration and zero lock, so it takes no time while still being Mandatory.
        Duration = 0.0f;
        UILockTime = 0.0f;
    }
    #endregion
}

public class UpdateStickySymbolsAnimation : SlotAnimation
{
    #region
    public List<StickySymbolBuff> Stickies;
    public UpdateStickySymbolsAnimation()
    {
        CanLoop = false;
        Mandatory = true;
        Duration = 1.0f;
        UILockTime = 1.0f;
    }
    #endregion
}

public class SwapSymbolAnimation : SlotAnimation
{
    #region
    public SwapSymbolAnimation(List<SymbolWithPosition> targets)
    {
        Targets = targets;
        CanLoop = false;
        // A base of 2 s plus 0.2 s per target: 5 targets give 3.0 s, which UILockTime copies.
        // targets must not be null, since its Count is read.
        Duration = 2.0f + 0.2f * targets.Count;
        UILockTime = Duration;
    }
    #endregion

    #region properties

    public List<SymbolWithPosition> Targets { get; set; }
    #endregion
}

public class ReplaySpinAnimation : AllWinningLinesAnimations
{
    public Spin SpinData;
    public int Replays;

    #region
    public ReplaySpinAnimation(List<WinningLine> lines, List<WinningScatter> scatters, double totalWinnings, bool deltas, BigWinType bigWin, string winSound, bool quickBigWinAnimation, Spin spinData, int replays)
        : base(lines, scatters, totalWinnings, deltas, bigWin, winSound, quickBigWinAnimation)
    {
        // Runs after the base constructor, so these values replace any big-win timing chosen
        // there.
        CanLoop = false;

        // Constant parts of 2 s and 4 s plus 5.25 s per replay: 2 replays give 2 + 10.5 + 4 = 16.5
        // s, with the UI locked for all of it.
        Duration = 2.0f + replays * 5.25f + 4.0f;
        UILockTime = Duration;
        Mandatory = true;
        BlockSecondaryUI = true;

        SpinData = spinData;
        Replays = replays;
    }
    #endregion
}

public class ShiftReelsAnimation : SlotAnimation
{
    #region
    public ShiftReelsAnimation(List<int> shifts, bool delayedShifts)
    {
        Shifts = shifts;
        CanLoop = false;
        Duration = 0.0f;
        DelayedShifts = delayedShifts;

        // Without delay, Duration becomes the largest absolute shift value, taken directly as
        // seconds: shifts {0, 2, -1} give 2.0 s.
        foreach (int shift in shifts)
        {
            if (delayedShifts)
            {
                // In delayed mode, each nonzero shift adds 0.4 s, and zero shifts add nothing, so
                // {0, 2, -1} gives 0.8 s at this point.
                if (shift != 0)
                {
                    Duration += 0.4f;
                }
            }
            else if (Math.Abs(shift) > Duration)
                Duration = Math.Abs(shift);
        }

        // Delayed mode adds one more 0.4 s, so {0, 2, -1} totals 1.2 s and an empty list still
        // gives 0.4 s. Without delay, an empty list gives 0.
        if (delayedShifts)
        {
            Duration += 0.4f;
        }

        // The UI stays locked for the whole computed time in both modes.
        UILockTime = Duration;
    }
    #endregion

    #region properties
    public List<int> Shifts { get; set; }
    public bool DelayedShifts { get; private set; }
    #endregion
}

public class NoShiftReelsAnimation : SlotAnimation
{
    #region
    public NoShiftReelsAnimation()
    {
        // Takes no time and locks nothing; only looping is turned off.
        CanLoop = false;
        Duration = 0.0f;
        UILockTime = Duration;
    }
    #endregion
}

public class ShowPostWinAd : SlotAnimation
{
    #region
    public ShowPostWinAd()
    {
        // Same zero timing as NoShiftReelsAnimation, with no payload.
        CanLoop = false;
        Duration = 0.0f;
        UILockTime = Duration;
    }
    #endregion
}

public class ResouceGrantAnimation : SlotAnimation
{
    #region
    public Resource Resource;
    public int ReelIndex;
    public int ReelPos;
    /// <summary>
    /// Zero Duration and lock. Resource, ReelIndex and ReelPos are not set by the constructor, so
    /// they stay null and 0 until assigned.
    /// </summary>
    public ResouceGrantAnimation()
    {
        CanLoop = false;
        Duration = 0.0f;
        UILockTime = 0.0f;
    }
    #endregion
}

public class DelayAnimation : SlotAnimation
{
    #region
    /// <summary>
    /// lockUI defaults to true, so DelayAnimation(1.5f) locks the UI for 1.5 s. Passing false keeps
    /// the delay but leaves the UI free.
    /// </summary>
    public DelayAnimation(float time, bool lockUI = true)
    {
        CanLoop = false;
        Duration = time;
        if (lockUI)
        {
            UILockTime = time;

        }
        else
        {
            UILockTime = 0.0f;
        }
    }
    #endregion
}
