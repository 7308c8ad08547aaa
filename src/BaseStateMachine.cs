/// <summary>
/// Top level state machine that manages other state machines and Slot States themselves
/// </summary>
public class BaseStateMachine
{
    public BaseStateMachine()
    {
        // This runs before any derived constructor body, so InitLoadingGameState enters while
        // derived properties are still unset.
        TransitionTo(new InitLoadingGameState());
    }

    public BaseState CurrentState { get; set; }

    /// <summary>
    /// Transition to new state is done within state machine, letting states execute 
    /// their enter/exit logic
    /// </summary>
    /// <param name="newState"></param>
    public void TransitionTo(BaseState newState)
    {
        // Executing states exit logic
        if (CurrentState != null)
            CurrentState.ExitState();

        // Passing null exits the current state and leaves the machine with no state.
        CurrentState = newState;

        // Executing states enter logic (if we didn't just finish everything with the exit method)
        if (CurrentState != null)
        {
            CurrentState.StateMachine = this;
            CurrentState.EnterState();
        }
    }
}
