using UnityEngine;
using Engine;

/// <summary>
/// Engine with slots data and logic, depends on sound manager, ad manager etc...
/// </summary>
public class ScreenStateMachine : BaseStateMachine
{
    // Constructor
    public ScreenStateMachine(User user, GameLogic ui)
        : base()
    {
        // These are assigned only after base() has entered InitLoadingGameState, so both are null
        // while that state enters.
        User = user;
        UI = ui;
    }

    #region Properties

    /// <summary>
    /// Reference to User instance 
    /// </summary>
    public User User { get; set; }

    /// <summary>
    /// Reference to GameLogic instance and its methods
    /// </summary>
    public GameLogic UI { get; set; }

    #endregion
}
