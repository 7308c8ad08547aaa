/*
 * Runs a hype effect on the reels as its own game state. Entering locks the spin button and starts
 * RunEffect on UnityRunner as a coroutine, which passes on each value the effect yields, stops any
 * reel still spinning, reports spinning complete and moves to PreBonusCheckAnimationState.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HypeReelsGameState : SlotsGameState
{
    private HypeEffect Effect { get; set; }

    public HypeReelsGameState(HypeEffect effect)
    {
        Effect = effect;
    }

    public override void EnterState()
    {
        base.EnterState();

        GameLogic.LockSpinButton(10.0f);

        UnityRunner.Instance.StartCoroutine(RunEffect());
    }

    public override void ExitState()
    {
        GameLogic.LockSpinButton(0.0f);
        base.ExitState();
    }

    public IEnumerator RunEffect()
    {
        var hype = Effect.BeginHype(View);
        while (hype.MoveNext())
        {
            yield return hype.Current;
        }

        // Reels the effect left spinning are stopped one by one before completion is reported to
        // the view.
        if (View.IsSpinning())
        {
            Debug.LogError("Hype Effect had an error which left the reels spinning");
            for (var reel = 0;reel < SlotMachine.Config.ReelCount;reel++)
            {
                View.StopSpinning(reel);
            }   
        }

        View.SpinningComplete();

        StateMachine.TransitionTo(new PreBonusCheckAnimationState());
    }
}
