/*
 * Triggers a transition and completes only when the transition calls back through OnComplete; a
 * null transition completes at once.
 */
using UnityEngine;
using System.Collections;

public class ShowTransitionOperation : MachineOperation
{
    public ShowTransitionOperation(SimpleTransition transition)
    {
        AutoComplete = false;
        Transition = transition;
    }
    
    private SimpleTransition Transition { get; set; }

    protected override IEnumerator Process()
    {
        if (Transition == null)
        {
            Complete();
            yield break;
        }

        Transition.OnComplete = Complete;
        Transition.Trigger();
    }
}
