/*
 * Runs a supplied action once as a machine operation and then completes; a null action completes
 * without doing anything.
 */
using System;
using System.Collections;
using HutongGames.PlayMaker;

public class LambdaOperation : MachineOperation
{
    public LambdaOperation(Action lambda)
    {
        Lambda = lambda;
    }
    
    private Action Lambda { get; set; }
    
    protected override IEnumerator Process()
    {
        if (Lambda != null)
        {
            Lambda();
        }

        Complete();
        
        yield break;
    }
}
