/*
 * Extends ParsePersistence so the remote record mostly carries experience. It keeps a FacebookUser
 * copy whose only change is a raised Exp. LoadUser lets the base class log in and read, then lifts
 * the local UserManager user's Exp if the remote value is higher. SaveUser rewrites the stored
 * json only when the local Exp is higher. It also marks the record as mobile and adds the Facebook
 * email and first name when they are available.
 */
using Parse;
using Serialization;
using System;
using Newtonsoft.Json;
using UnityEngine;
using Facebook.Unity;

public class FBParseSyncPersistence : ParsePersistence
{
    public Engine.User FacebookUser;

    public override void SaveUser(Engine.User user, Action onComplete)
    {
        // Nothing is saved, and onComplete is not called, until LoadUser or FromParsePersistence
        // has supplied FacebookUser.
        if (user == null || FacebookUser == null)
            return;
        
        // Skips the save entirely, callback included, when the local Exp is lower and the record
        // already holds an email.
        if (user.Exp < FacebookUser.Exp && ParseUser.ContainsKey("fb_email") && !string.IsNullOrEmpty(ParseUser.Get<string>("fb_email")))
            return;

        if (user.Exp > FacebookUser.Exp)
        {
            FacebookUser.Exp = user.Exp;           
            var json = UnitySerializer.JSONSerialize(FacebookUser.ToSerializableCopy());
            if (string.IsNullOrEmpty(json))
                throw new Exception("Failed to serialize user into JSON");

            ParseUser["json"] = json;
        }

        ParseUser["mobileUser"] = true;
        if (FB.IsLoggedIn && FacebookManager.Instance.LocalUser != null)        
        {
            if (!string.IsNullOrEmpty(FacebookManager.Instance.LocalUser.Email))
                ParseUser["fb_email"] = FacebookManager.Instance.LocalUser.Email;

            if (!string.IsNullOrEmpty(FacebookManager.Instance.LocalUser.FirstName))
                ParseUser["fb_name"] = FacebookManager.Instance.LocalUser.FirstName;
        }
        
        ParseUser.SaveAsync().ContinueWith(t =>
        {
            if (onComplete != null)
                onComplete();

            if (t.IsFaulted || t.IsCanceled)
                Debug.LogError("Could not save user EXP to Parse: " + (t.IsFaulted ? t.Exception.GetBaseException().Message : "cancelled"));
            else
                Debug.Log("Saved user EXP to Parse");
        });
    }

    public override void LoadUser(Action<Engine.User> onComplete)
    {
        base.LoadUser((u) =>
        {
            // If the record exists but has no stored json, a new User stands in, so later saves
            // can still write Exp.
            FacebookUser = u ?? (ParseUser != null ? new Engine.User() : null);
            if (FacebookUser == null || UserManager.Instance.User == null)
            {
                if (onComplete != null)
                    onComplete(null);

                return;
            }

            if (FacebookUser.Exp > UserManager.Instance.User.Exp)
            {
                UserManager.Instance.User.Exp = FacebookUser.Exp;
                UserManager.Instance.User.CheckLevelUp(true);                
            }

            if (onComplete != null)
                onComplete(FacebookUser);
        });
    }

    public static FBParseSyncPersistence FromParsePersistence(ParsePersistence persistence, Engine.User facebookUser)
    {
        return new FBParseSyncPersistence() {
            ParseUser = persistence.ParseUser,
            FacebookUser = facebookUser
        };
    }
}
