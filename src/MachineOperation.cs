/*
 * Base type for one step of a machine's operation sequence. Execute drives the virtual Process
 * coroutine and, when AutoComplete is set, completes the step once the coroutine ends. Skip ends
 * the step early. Complete marks the step done only once, running the OnSkippedOrCompleted hook
 * and then the completion callback.
 */
using UnityEngine;
using System;
using System.Collections;
using Engine;

public class MachineOperation
{
    public MachineOperation()
    {
        AutoComplete = true;
    }

    public int Priority { get; set; }
    public bool Skippable { get; set; }
    public bool SkipBlock { get; set; }
    public bool RunInBackground { get; set; }
    public bool IsDone { get; private set; }
    public Action<MachineOperation> OnCompleteCallback { get; set; }
    protected bool AutoComplete { get; set; }
    protected bool WasSkipped { get; set; }
    
    public IEnumerator Execute()
    {
        if (IsDone) yield break;
        
        IEnumerator e = Process();
        // IsDone is checked before each step, so a Skip or Complete during a yield stops the
        // coroutine without advancing it again.
        while (!IsDone && e.MoveNext())
        {
            yield return e.Current;
        }
        if (!IsDone && AutoComplete)
        {
            Complete();
        }
    }
    
    public virtual bool Skip()
    {
        if (IsDone) return false;
        // Background operations can be skipped even when Skippable is false.
        if (!Skippable && !RunInBackground) return false;
        OnSkipped();
        Complete();
        return true;
    }

    protected virtual IEnumerator Process()
    {
        Complete();
        yield break;
    }

    protected void Complete()
    {
        // This guard means the hook and callback run once, even if both Skip and the coroutine
        // reach Complete.
        if (IsDone) return;

        IsDone = true;
        OnSkippedOrCompleted();
        if (OnCompleteCallback != null)
        {
            OnCompleteCallback(this);
        }
    }

    protected virtual void OnSkipped()
    {
        WasSkipped = true;
    }

    protected virtual void OnSkippedOrCompleted()
    {
    }
}
