/*
 * Dialog base whose RaiseComplete invokes OnComplete only when a handler is subscribed.
 */
using Engine;
using System;
using UnityEngine;

public class TransitionDialog
{
    public event Action OnComplete;
    public void RaiseComplete()
    {
        if (OnComplete != null)
            OnComplete();
    }
}
