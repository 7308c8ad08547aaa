using UnityEngine;
using Serialization;
using Newtonsoft.Json;
using Engine;
using System;

/// <summary>
/// This class is a placeholder for any (minimal) testing that
/// needed to be put in place before a real persistence was
/// hooked up to get a user down. Kept here in case that is needed again.
/// </summary>
public class PlaceholderPersistence : IPersistence
{
    /// <summary>
    /// Saves nothing, but onComplete still fires so callers proceed.
    /// </summary>
    public void SaveUser(User user, System.Action onComplete)
    {
        Debug.Log("Placeholder SaveUser called!");

        if (onComplete != null)
            onComplete();
    }

    public void LoadUser(System.Action<User> onComplete)
    {
        // Always hands back a fresh User synchronously, before the completion log.
        User u = new User();
        Debug.Log("Placeholder LoadUser called!");
        onComplete(u);
        Debug.Log("Placeholder LoadUser completed!");
    }
}
