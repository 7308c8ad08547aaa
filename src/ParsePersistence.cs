/*
 * Stores the game user as one JSON string in the "json" field of a Parse user record, logging in
 * with the current Facebook access token. LoadUser must run first because it sets ParseUser, which
 * SaveUser needs. Task continuations pass results and callbacks to UserManager.AddDelayedAction
 * instead of calling them directly.
 */
using Parse;
using Serialization;
using System;
using Newtonsoft.Json;
using System.Threading.Tasks;
using UnityEngine;
using Facebook.Unity;

public class ParsePersistence : IPersistence
{
    private static string JsonKey = "json";

    /// <summary>
    /// The protected setter is what lets FBParseSyncPersistence.FromParsePersistence reuse an
    /// existing login.
    /// </summary>
    public ParseUser ParseUser { get; protected set; }

    public virtual void SaveUser(Engine.User user, Action onComplete)
    {
        if (ParseUser == null)
        {
            Debug.LogError("Unable to save user to parse because the user is not logged into FB");
            if (onComplete != null)
                onComplete();
            return;
        }

        var json = UnitySerializer.JSONSerialize(user.ToSerializableCopy());
        if (string.IsNullOrEmpty(json))
            throw new Exception("Failed to serialize user into JSON");

        ParseUser[JsonKey] = json;

        ParseUser.SaveAsync().ContinueWith(t =>
        {
            // Failures are only logged. onComplete still runs after a failure or cancellation, so
            // callers cannot tell a failed save from a good one.
            if (t.IsFaulted || t.IsCanceled)
                Debug.LogError("Parse save failed: " + (t.IsFaulted ? t.Exception.GetBaseException().Message : "cancelled"));

            UserManager.Instance.AddDelayedAction(() =>
            {
                if (onComplete != null)
                    onComplete();
            });
        });
    }

    public virtual void LoadUser(System.Action<Engine.User> onComplete)
    {
       

        //Parse sync service (to save Facebook Friend rankings)
        if (!FB.IsLoggedIn)
        {
            Debug.LogError("Not logged into Facebook");
            // This null is delivered synchronously, unlike the later results, which go through the
            // delayed action.
            onComplete(null);
            return;
        }

        ParseFacebookUtils.LogInAsync(
             AccessToken.CurrentAccessToken.UserId,
             AccessToken.CurrentAccessToken.TokenString,
             AccessToken.CurrentAccessToken.ExpirationTime).ContinueWith(u =>
        {
            // Faulted and cancelled logins both end in onComplete(null), the same result as a
            // record with no saved json.
            if (u.IsFaulted)
            {
                Debug.Log("Parse Login task IsFaulted");
                foreach (var e in u.Exception.InnerExceptions)
                {
                    Debug.LogError("Parse Login Async Exception: " + e.Message);
                    Debug.LogError(e.StackTrace);
                }
                UserManager.Instance.AddDelayedAction(() => onComplete(null));
            }
            else if (u.IsCanceled)
            {
                Debug.Log("Parse Login Aysnc task was cancelled");
                UserManager.Instance.AddDelayedAction(() => onComplete(null));
            }
            else
            {
                UserManager.Instance.AddDelayedAction(() =>
                {
                    ParseUser = u.Result;
                    // A record with no json field yields null, but ParseUser is already set, so a
                    // later SaveUser writes the field.
                    if (!ParseUser.ContainsKey(JsonKey))
                    {
                        onComplete(null);
                        return;
                    }

                    Debug.Log("Got a user back from parse");
                    string json = ParseUser.Get<string>(JsonKey);
                    Engine.User user = UnitySerializer.JSONDeserialize<Engine.User>(json);

                    // Called directly because this code already runs inside the delayed action.
                    onComplete(user);
                });
            }
        });
    }
}
