/*
 * Saves and loads the game user as a JSON string kept under one key of a remote RPUser record,
 * after logging in with the current Facebook access token. LoadUser has to succeed first because
 * it sets RPUser; until then SaveUser only logs, calls onComplete and returns. Both operations run
 * as coroutines on UnityRunner, and successful completions are handed to
 * UserManager.AddDelayedAction instead of being invoked inside the coroutine callback.
 */
using UnityEngine;
using Serialization;
using System;
using Newtonsoft.Json;
using Facebook.Unity;

public class BelveTecPersistence : IPersistence
{
	private static string JsonKey = "json";
	
	public BelveTec.RPUser RPUser { get; protected set; }
	
	/// <summary>
	/// Static, so the in-progress guard is shared by every instance. A save requested before the
	/// previous one finishes is dropped, but its callback still runs.
	/// </summary>
	static bool isSaving;
	
	public virtual void SaveUser(Engine.User user, Action onComplete)
	{
		if (RPUser == null)
		{
			Debug.LogError("Unable to save user to (rocket)parse because the user is not yet logged into FB / loaded from Parse");
			if (onComplete != null)
				onComplete();
			return;
		}
		
		if (isSaving)
		{
			Debug.LogWarning("Already in-progress on a save; ignoring this one.");
			if (onComplete != null)
				onComplete();
			return;
		}
		
		
		var json = UnitySerializer.JSONSerialize(user.ToSerializableCopy());
		if (string.IsNullOrEmpty(json))
			throw new Exception("Failed to serialize user into JSON");
		
		RPUser[JsonKey] = json;
		// The flag is set only after serialization succeeds, so a serialization exception never
		// leaves the guard stuck on.
		isSaving = true;
		UnityRunner.Instance.StartCoroutine(RPUser.Save(() =>
		{
			isSaving = false;
			
			UserManager.Instance.AddDelayedAction(() =>
			{
				if (onComplete != null)
					onComplete();
			});
		}));
	}
	
	public virtual void LoadUser(System.Action<Engine.User> onComplete)
	{
		//Parse sync service (to save Facebook Friend rankings)
		if (!FB.IsLoggedIn)
		{
			Debug.LogError("Not logged into Facebook");
			onComplete(null);
			return;
		}
		
		UnityRunner.Instance.StartCoroutine(BelveTec.RPUser.LoginViaFacebook(
			 AccessToken.CurrentAccessToken.UserId,
			 AccessToken.CurrentAccessToken.TokenString,
			 AccessToken.CurrentAccessToken.ExpirationTime,
			(req,parseUser) =>
		{
			// skip user status check; must be logged in to get this far
			
			if (!string.IsNullOrEmpty(req.Error))
			{
				Debug.LogError("BelveTec Login task failed: " + req.Error);
				onComplete(null);
			}
			else
			{
				UserManager.Instance.AddDelayedAction(() =>
				{
					RPUser = parseUser;
					if (!parseUser.ContainsKey(JsonKey))
					{
						onComplete(null);
						return;
					}
					
					Debug.Log("Got a user back from (rocket)parse");
					string json = parseUser[JsonKey] as string;
					Engine.User user = UnitySerializer.JSONDeserialize<Engine.User>(json);
					
					onComplete(user);
				});
			}
		}));
	}
}
