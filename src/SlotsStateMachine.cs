/// <summary>
/// State machine that handles transition between game states
/// </summary>
public class SlotsStateMachine : ScreenStateMachine
{
    #region State Management

    /// <summary>
    /// State mahcine constructor. Handles initializing state machine instance,
    /// passing all needed information 
    /// </summary>
    public SlotsStateMachine(Engine.ISlotMachine machine, Engine.User user, SlotMachineView view, GameLogic ui)
        : base(user, ui)
    {
        // These are assigned only after the base constructors have entered InitLoadingGameState,
        // so that state sees them as null.
        SlotMachine = machine;
        View = view;
    }
    #endregion

    #region Properties

    public Engine.ISlotMachine SlotMachine { get; set; }
    /// <summary>
    /// This stays null until a spin is stored, and states that read LastSpin.Result need it set.
    /// </summary>
    public Engine.Spin LastSpin { get; set; }
    public SlotMachineView View { get; set; }
    /// <summary>
    /// This defaults to false, and nothing in this class sets it.
    /// </summary>
    public bool Autospinning { get; set; }

    #endregion
}

/// <summary>
/// State machine that handles transition between game states
/// </summary>
public class AutoSpinSlotsStateMachine : SlotsStateMachine
{
    #region State Management

    /// <summary>
    /// State mahcine constructor. Handles initializing state machine instance,
    /// passing all needed information 
    /// </summary>
    public AutoSpinSlotsStateMachine(Engine.ISlotMachine machine, Engine.User user, SlotMachineView view, GameLogic ui)
        : base(machine, user, view, ui)
    {
        // FreeSpinGameState zeroes this on entry and reads it when spins can no longer be
        // afforded.
        TotalWinnings = 0.0;
    }
    #endregion

    #region Properties

    public double TotalWinnings { get; set; }

    #endregion
}

/// <summary>
/// State machine that handles transition between bonus states
/// </summary>
public class BonusStateMachine : ScreenStateMachine
{
    #region State Management

    /// <summary>
    /// State mahcine constructor. Handles initializing state machine instance,
    /// passing all needed information 
    /// </summary>
    public BonusStateMachine(Engine.BonusMachine machine, Engine.User user, IBonusView view, GameLogic ui)
        : base(user, ui)
    {
        View = view;
        // This starts at zero, and the bonus states copy it when the bonus view completes.
        TotalWinnings = 0;
        // The runtime type of this machine decides which first state BonusGameState enters.
        Machine = machine;
    }
    #endregion

    #region Properties

    /// <summary>
    /// Holds reference to bonus instance
    /// </summary>
    public Engine.BonusMachine Machine { get; set; }

    /// <summary>
    /// View that handles user interactions and asset modifications
    /// </summary>
    public IBonusView View { get; set; }

    /// <summary>
    /// Total bonus winnings, from pick 3 choice or pick reward to popped fish.
    /// </summary>
    public double TotalWinnings { get; set; }

    #endregion
}
