using System;

/// <summary>
/// Occasionally we need to wait for a secondary UI or something to resolve before moving on.  Use this state.
/// </summary>
public class WaitGameState : SlotsGameState
{
	private SlotsGameState Next;
    
	public WaitGameState(SlotsGameState next)
	{
		Next = next;
	}

	public override void EnterState()
	{
		base.EnterState();
		// The state stays here until the view raises OnWaitComplete.
		View.OnWaitComplete += StateMachine_OnWaitComplete;
	}

	private void StateMachine_OnWaitComplete(object sender, EventArgs e)
	{
		// Unsubscribed first so a later OnWaitComplete cannot trigger a second transition.
		View.OnWaitComplete -= StateMachine_OnWaitComplete;
        
		StateMachine.TransitionTo(Next);
	}
}
