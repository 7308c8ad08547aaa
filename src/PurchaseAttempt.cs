/*
 * Tracks one purchase's outcome: platforms call TriggerComplete or TriggerError, and State starts
 * as Processing, the enum's default value.
 */
using Engine;
using Engine.Views;
using Hydra.HyperCore.StateMachine;
using UnityEngine;

public class PurchaseAttempt
{
    public enum PurchaseState
    {
        Processing,
        Error,
        Complete
    }

    public PurchasePackage Package { get; set; }

    public PurchaseState State { get; set; }

    public string Source { get; set; }

    public string ErrorMessage { get; private set; }

    public void TriggerComplete()
    {
        // Grant runs first, then LogSuccess sets the purchased flag and saves the user, and only
        // then does State read Complete.
        Package.Grant();
        Package.LogSuccess(Source);
        State = PurchaseState.Complete;
    }

    public void TriggerError(string message)
    {
        ErrorMessage = message;
        Debug.LogError("Purchase Attempt Failed: " + message);
        State = PurchaseState.Error;
    }

    public static PurchaseAttempt CreateFailed(string reason)
    {
        // The returned attempt has no Package, only the Error state and its message.
        PurchaseAttempt attempt = new PurchaseAttempt();
        attempt.TriggerError(reason);

        return attempt;
    }
}
