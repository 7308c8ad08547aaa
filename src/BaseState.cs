/// <summary>
/// BaseState is a minimal abstract state that grants which states must implement.
/// It also has some methods that are shared between all game screens
/// </summary>
public class BaseState
{
    #region Properties
    public BaseStateMachine StateMachine { get; set; }

    /// <summary>
    /// EnterState sets this true and ExitState sets it false. An override that skips the base call
    /// leaves it unchanged.
    /// </summary>
    public bool Active;
    #endregion

    #region State management

    /// <summary>
    /// Defines state enters logic.
    /// </summary>
    public virtual void EnterState()
    {
        Active = true;
    }

    /// <summary>
    /// Defines state exits logic.
    /// </summary>
    public virtual void ExitState()
    {
        Active = false;
    }
    #endregion
}
