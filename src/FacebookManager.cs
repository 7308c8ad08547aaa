/*
 * Wraps the Facebook SDK for the game: it loads and caches the signed-in user and friends, loads,
 * filters and deletes app requests, sends gift requests and checks a permission. Graph calls are
 * asynchronous, so the two loaders are coroutines run on UnityRunner that poll a flag set by the
 * SDK callback and give up after the shared timeout. Getters answer from cached data when it is
 * present and otherwise start a load. Request ids deleted this session are kept in a set, so they
 * stay out of later results and are deleted again if the server still returns them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using Facebook.Unity;
public class FacebookManager
{
    private static FacebookManager mInstance;

    public static FacebookManager Instance
    {
        get
        {
            return mInstance ?? (mInstance = new FacebookManager());
        }
    }

    /// <summary>
    /// Asks for the profile fields plus up to 1500 friends and 1500 invitable friends, each with
    /// context and a 128 by 128 picture.
    /// </summary>
    static string mUserQuery = "me?fields=id,first_name,name,gender,email,age_range,friends.limit(1500).fields(first_name,name,id,context,picture.width(128).height(128)),invitable_friends.limit(1500).fields(first_name,name,id,context,picture.width(128).height(128))";
    /// <summary>
    /// LoadUserRequests appends the current access token.
    /// </summary>
    static string mRequestAllQuery = "me/apprequests?access_token=";
    /// <summary>
    /// After 15 seconds without a response, both loaders carry on as if no data came back.
    /// </summary>
    static TimeSpan TimeoutPeriod = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Ids removed through DeleteRequest. They are filtered out of every request result and deleted
    /// again if a reload returns them.
    /// </summary>
    HashSet<string> requestsAcceptedThisSession;
    public FBUser LocalUser {get;private set;}
    /// <summary>
    /// Filled only by LoadLocalUser; null until a load succeeds.
    /// </summary>
    private List<FBUser> AppFriends {get;set;}
    private List<FBUser> NonAppFriends {get;set;}
    private List<FBRequest> Requests {get;set;}

    private FacebookManager() 
    {
        this.Requests = new List<FBRequest>();
        this.requestsAcceptedThisSession = new HashSet<string>();
    }

    /// <summary>
    /// The to array must be non-null, since its length is logged before the request. onSuccess runs
    /// only when there is no error and the result is not marked cancelled.
    /// </summary>
    public void SendGift(string openGraphId, string message, string[] to, string title = "", string data = "", Action onSuccess = null)
    {
        StatsManager.Instance.LogEvent("FacebookGiftSendAttempt", new Dictionary<string, object>()
        { { "id", openGraphId }, { "amount", to.Length }, {"friendIds", to} } );

        FB.AppRequest(
            message: message,
            actionType: OGActionType.SEND,
            objectId: openGraphId,
            to: to,
            data: data,
            title:title,
            callback: delegate(IAppRequestResult r)
            { 
                Debug.Log("Sent AppRequest");

                IDictionary<string, object> result = r.ResultDictionary;
                if(!String.IsNullOrEmpty(r.Error))
                {
                    StatsManager.Instance.LogEvent("FacebookGiftSendFailed", new Dictionary<string, object>()
                    { { "id", openGraphId }, { "amount", to.Length }, {"friendIds", to} } );
                }
                else if (result != null && result.ContainsKey("cancelled") && Convert.ToBoolean(result["cancelled"]))
                {
                    StatsManager.Instance.LogEvent("FacebookGiftCancelled", new Dictionary<string, object>()
                    { { "id", openGraphId }, { "amount", to.Length }, {"friendIds", to} } );
                }
                else
                {
                    StatsManager.Instance.LogEvent("FacebookGiftSent", new Dictionary<string, object>()
                    { { "id", openGraphId }, { "amount", to.Length }, {"friendIds", to} } );

                    if(onSuccess != null) onSuccess();
                }
            });
    }

    /// <summary>
    /// The cache is used only when it holds at least one request and allowCache is true, so an
    /// empty cache always triggers a reload.
    /// </summary>
    public void GetRequests(Action<List<FBRequest>> callback, bool allowCache = true)
    {
        if(this.Requests != null && this.Requests.Count > 0 && allowCache)
        {
            FilterRequests(callback);
            return;
        }
        else
        {
        UnityRunner.Instance.StartCoroutine(LoadUserRequests(() =>
        {
            FilterRequests(callback);
        }));
        }
    }

    /// <summary>
    /// Gives the callback a new list without the ids accepted this session. A null callback means
    /// nothing is done.
    /// </summary>
    void FilterRequests(Action<List<FBRequest>> callback)
    {
        if(callback!=null)
        {
            if(this.Requests!=null && this.requestsAcceptedThisSession != null)
            {
                var temp = new List<FBRequest>(this.Requests.FindAll((FBRequest request) =>
                {
                        return !this.requestsAcceptedThisSession.Contains(request.Id);
                }));

                    callback(temp);
            }
            else
            {
                callback(new List<FBRequest>());
            }
        }
    }

    /// <summary>
    /// The request is removed locally and its id recorded before the Graph delete. It therefore
    /// stays hidden for the session even if the delete call fails.
    /// </summary>
    public void DeleteRequest(string requestId)
    {
        if(String.IsNullOrEmpty(requestId))
        {
            return;
        }
        
        if(this.Requests != null && this.Requests.Count > 0)
        {
            var found = this.Requests.FirstOrDefault(r => r.Id == requestId);
            if(found != null)
            {
                this.Requests.Remove(found);
            }
        }

        if (!this.requestsAcceptedThisSession.Contains(requestId))
        {
            this.requestsAcceptedThisSession.Add(requestId);
        }

        FB.API(
            url: requestId,  
            method: HttpMethod.DELETE,
            callback: delegate(IGraphResult result)
            {
                if(!String.IsNullOrEmpty(result.Error))
                {
                    // Every other error text is logged.
                    if(!result.Error.Contains("#803"))
                    {
                        Debug.LogError(result.Error);
                    }
                }
            }
        );
        
    }

    public void DeleteAllRequests()
    {
        // Iterates over a copy because DeleteRequest removes entries from Requests, and changing a
        // list while enumerating it throws.
        foreach(FBRequest r in Requests.ToList())
        {
            DeleteRequest(r.Id);
        }
    }

    /// <summary>
    /// Returns the merged Friends list of the cached user. If the load fails, the callback receives
    /// null.
    /// </summary>
    public void GetFriends(Action<List<FBUser>> callback)
    {
        if(this.LocalUser != null)
        {
            if(callback != null) callback(this.LocalUser.Friends);
        }
        else
        {
            UnityRunner.Instance.StartCoroutine(LoadLocalUser((FBUser u)=> 
            {
                if(callback != null) callback(this.LocalUser == null ? null : this.LocalUser.Friends);
            }));
        }
    }

    /// <summary>
    /// A failed load leaves AppFriends null, so the callback gets null and the next call tries
    /// again. GetNonAppFriends below behaves the same way.
    /// </summary>
    public void GetAppFriends(Action<List<FBUser>> callback)
    {
        if(this.AppFriends != null)
        {
            if(callback != null) callback(this.AppFriends);
        }
        else
        {
            UnityRunner.Instance.StartCoroutine(LoadLocalUser((FBUser u)=> 
            {
                if(callback != null) callback(this.AppFriends);
            }));
        }
    }
    
    public void GetNonAppFriends(Action<List<FBUser>> callback)
    {
        if(this.NonAppFriends != null)
        {
            if(callback != null) callback(this.NonAppFriends);
        }
        else
        {
            UnityRunner.Instance.StartCoroutine(LoadLocalUser((FBUser u)=> 
            {
                if(callback != null) callback(this.NonAppFriends);
            }));
        }
    }

    /// <summary>
    /// The callback gets NotAsked on an error, when the permission is absent, or for any status
    /// other than granted or declined.
    /// </summary>
    public void CheckPermission(string permission, Action<FBPermissionResult> callback)
    {
        FB.API("/me/permissions", HttpMethod.GET, delegate (IGraphResult fbResult)
        {
            if (!String.IsNullOrEmpty(fbResult.Error))
            {
                Debug.Log("Error Response:\n" + fbResult.Error);
            }
            else
            {
                Debug.Log("Get user's permissions was successful!");
                Debug.Log("Result: " + fbResult.RawResult);
                var dict = fbResult.ResultDictionary;
                // Assumes a successful result has a "data" list whose entries hold "permission"
                // and "status" strings; the direct casts throw otherwise.
                foreach (var perm in (List<object>)dict["data"])
                {
                    if ((string)((Dictionary<string, object>)perm)["permission"] == permission)
                    {
                        string status = (string)((Dictionary<string, object>)perm)["status"];
                        if (status == "granted")
                        {
                            callback(FBPermissionResult.Granted);
                            return;
                        }
                        else if (status == "declined")
                        {
                            callback(FBPermissionResult.Declined);
                            return;
                        }
                    }
                }
            }
            callback(FBPermissionResult.NotAsked);
        });

    }

    /// <summary>
    /// Replaces Requests with the server's pending requests, then runs onComplete. onComplete also
    /// runs after an error, a timeout or an empty result, leaving Requests empty.
    /// </summary>
    IEnumerator LoadUserRequests(Action onComplete)
    {
        var waiting = true;
        IDictionary<string, object> requestsJson = null;

        FB.API(
            url: mRequestAllQuery + AccessToken.CurrentAccessToken.TokenString,  
            method: HttpMethod.GET,  
            callback: delegate(IGraphResult r)
            {
                if(string.IsNullOrEmpty(r.Error))
                {
                    requestsJson = r.ResultDictionary;
                }
                else
                {
                    Debug.LogError(r.Error);
                }
                waiting = false;
            }
        );

        // This runs before the response arrives, so readers see an empty list while the load is
        // waiting.
        this.Requests.Clear();
        
        var timeout = DateTime.UtcNow + FacebookManager.TimeoutPeriod;
        // Yields once per frame until the callback clears the flag or the timeout passes.
        while (waiting && DateTime.UtcNow < timeout)
        {
            yield return null;
        }
        
        if (requestsJson == null || requestsJson.Count == 0)
        {
            if(onComplete != null) onComplete();
            yield break;
        }

        Debug.Log("FB Requests:\n" + requestsJson);
        
        List<object> requestList = null;
        if (requestsJson.ContainsKey("data"))
        {
            requestList = requestsJson["data"] as List<object>;
        }
        
        if (requestList == null)
        {
            Debug.LogError("Failed to parse request data from FB");
        }
        else if (requestList.Count > 0)
        {
            for (var i = 0; i < requestList.Count; i++)
            {
                var requestData = requestList[i] as Dictionary<string, object>;
                if (requestData == null) continue;
                
                var request = FBRequest.FromData(requestData);
                // A request accepted earlier this session but returned again is deleted once more
                // instead of being listed.
                if (this.requestsAcceptedThisSession.Contains(request.Id))
                {
                    DeleteRequest(request.Id);
                }
                else
                {
                    this.Requests.Add(request);
                }
            }
        }

        if(onComplete != null) onComplete();
    }

    /// <summary>
    /// With a null onComplete, this returns without loading anything.
    /// </summary>
    public void LoadRemoteOrCachedUser(Action<FBUser> onComplete)
    {
        if (onComplete == null) return;
        
        if (this.LocalUser != null)
            onComplete(this.LocalUser);
        else
            UnityRunner.Instance.StartCoroutine(LoadLocalUser(onComplete));
    }


    /// <summary>
    /// On failure or timeout, the cached user and friend lists are left unchanged and onComplete
    /// receives null.
    /// </summary>
    public IEnumerator LoadLocalUser(Action<FBUser> onComplete)
    {
        var waiting = true;
        IDictionary<string, object> userData = null;
        FB.API(
            url: FacebookManager.mUserQuery,
            method: HttpMethod.GET,
            callback: delegate(IGraphResult r)
            {
                if (string.IsNullOrEmpty(r.Error))
                {
                    userData = r.ResultDictionary;
                }
                else
                {
                    Debug.LogError(r.Error);
                }
                
                waiting = false;
            }
        );
        
        var timeout = DateTime.UtcNow + FacebookManager.TimeoutPeriod;
        while (waiting && DateTime.UtcNow < timeout)
        {
            yield return null;
        }
        
        if (userData == null || userData.Count == 0)
        {
            if(onComplete != null)
                onComplete(null);
            yield break;
        }

        this.LocalUser = FBUser.FromData(userData);
        // LocalUser.Friends merges both lists. AppFriends and NonAppFriends are parsed separately
        // from the same data, so they are distinct lists with separate user objects.
        this.NonAppFriends = userData.ContainsKey("invitable_friends") ? FBUser.ParseFriends(userData["invitable_friends"] as Dictionary<string, object>) : new List<FBUser>();
        this.AppFriends = userData.ContainsKey("friends") ? FBUser.ParseFriends(userData["friends"] as Dictionary<string, object>) : new List<FBUser>();
        
        if(onComplete != null)
            onComplete(this.LocalUser);

    }

    /// <summary>
    /// Builds a Graph picture address for the id, asking for a 140 by 140 image; no request is made
    /// here.
    /// </summary>
    public static string GenerateFBImageURL(string fbid) {
        return "https://graph.facebook.com/" + fbid + "/picture?type=large&height=140&width=140";
    }
}
