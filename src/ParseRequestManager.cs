using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Parse;
using UnityEngine;
using Engine;

/// <summary>
/// A wrapper around our RESTful requests to the Parse-hosted cloud code. Includes built in
/// support for timeouts and basic network idiosyncrasies. Include additional global functionality by
/// adding more methods below.
///
/// It is expected that there will be only one instance of this class in any given scene.
/// </summary>
public sealed class ParseRequestManager : MonoBehaviour
{
    /// <summary>
    /// In seconds; used whenever no positive timeout is given.
    /// </summary>
    private const float DefaultTimeout = 5; 

    NetworkReachability internetReachability;
    int nextRequestId;

    Dictionary<int, DateTime> requestTimestamps;
    /// <summary>
    /// Request id maps to true once it has timed out. The entry is removed when the completion is
    /// handled first, so a missing key means that request is finished.
    /// </summary>
    Dictionary<int, bool> timeoutStatuses;

    object nextRequestIdLock;
    object timeoutStatusesLock;

    /// All operations that need to run on the main thread also need to write to the queue.
    Queue<Action> mainThreadQueue;
    DynamicParseInitializeBehaviour initializationBehaviour;
    Queue<DeferredRequest> deferredRequests;
    /// <summary>
    /// Keys are the request id and unique id joined by a space, so only one deferred request per
    /// pair is queued.
    /// </summary>
    HashSet<string>        deferredRequestIds;

    /// <summary>
    /// Holds a request and its callbacks until initialization is found.
    /// </summary>
    private struct DeferredRequest
    {
        private readonly string                                       m_requestId;
        private readonly Dictionary<string, object>                   m_requestArgs;
        private readonly Action<Dictionary<string, object>>           m_onSuccess;
        private readonly Action<ParseRequestManager.StatusCode>       m_onFailure;
        private readonly string                                       m_requestUniqueId;

        public DeferredRequest(string requestId, Dictionary<string, object> requestArgs, Action<Dictionary<string, object>> onSuccess, Action<ParseRequestManager.StatusCode> onFailure, string requestUniqueId)
        {
            m_requestId       = requestId;
            m_requestArgs     = requestArgs;
            m_onSuccess       = onSuccess;
            m_onFailure       = onFailure;
            m_requestUniqueId = requestUniqueId;
        }

        public string                                   RequestId   { get { return m_requestId; } }
        public Dictionary<string, object>               RequestArgs { get { return m_requestArgs; } }
        public Action<Dictionary<string, object>>       OnSuccess   { get { return m_onSuccess; } }
        public Action<ParseRequestManager.StatusCode>   OnFailure   { get { return m_onFailure; } }
        public string                                   RequestUniqueId { get { return m_requestUniqueId; } }
    }

    /// <summary>
    /// Status codes which represent whether a request was successful.
    /// </summary>
    public enum StatusCode
    {
        Success = 0,
        NetworkFailure,
        NotConnected,
        Timeout
    }

    public NetworkReachability InternetReachability { get { return internetReachability; } }
    public bool IsInitialized { get { return initializationBehaviour != null && initializationBehaviour.Initialized; } }

    void Awake()
    {
        nextRequestIdLock = new object();
        timeoutStatusesLock = new object ();
        timeoutStatuses = new Dictionary<int, bool>();
        requestTimestamps = new Dictionary<int, DateTime>();
        mainThreadQueue = new Queue<Action>();
        internetReachability = Application.internetReachability;

        deferredRequests = new Queue<DeferredRequest>();
        deferredRequestIds = new HashSet<string>();
    }

    void Start()
    {
        StartCoroutine(PollInternetReachability());
        StartCoroutine(VerifyInitialization());
    }

    private IEnumerator PollInternetReachability()
    {
        while (true)
        {
            // Cached once a second; task continuations read this field instead of Application.
            yield return new WaitForSeconds(1);
            internetReachability = Application.internetReachability;
        }
    }

    private IEnumerator VerifyInitialization()
    {
        while (true)
        {
            // Retried every second until found; requests are deferred until then.
            initializationBehaviour = FindObjectOfType(typeof(DynamicParseInitializeBehaviour)) as DynamicParseInitializeBehaviour;
      
            if (initializationBehaviour != null)
            {
                yield break;
            }

            yield return new WaitForSeconds(1);
        }
    }

    void Update()
    {
        lock (mainThreadQueue)
        {
            if(mainThreadQueue.Count > 0)
            {
                // Runs only actions present on entry. Actions queued by these actions wait until
                // the next frame. Other threads block on the lock while actions run.
                int thresh = mainThreadQueue.Count;
                for(int i = 0; mainThreadQueue.Count > 0 && i < thresh; ++i)
                {
                    Action func = mainThreadQueue.Dequeue();
                    func();
                }

            }
        }

        if (IsInitialized && deferredRequests.Count > 0)
        {
            // At most one deferred request is sent per frame.
            DeferredRequest request = deferredRequests.Dequeue();

            // Removing the key lets the same pair be deferred again later.
            deferredRequestIds.Remove(request.RequestId + " " + request.RequestUniqueId);

            SendRequest(request.RequestId, request.RequestArgs, request.OnSuccess, request.OnFailure, request.RequestUniqueId);
        }
    }

    /// <summary>
    /// Initiates a request for the requested cloud function with the given parameters, and timeout. Passes back a status code representing
    /// whether the request succeeded or failed.
    /// </summary>
    public void SendRequest(string requestIdString, Dictionary<string, object> args, Action<Dictionary<string, object>> onSuccess, Action<ParseRequestManager.StatusCode> onFailure, string requestUniqueId = "")
    {
        if (!IsInitialized)
        {
            // A duplicate is dropped, and its callbacks are never called.
            if (deferredRequestIds.Add(requestIdString + " " + requestUniqueId))
            {
                deferredRequests.Enqueue(new DeferredRequest(requestIdString, args, onSuccess, onFailure, requestUniqueId));
            }

            return;
        }

        // The timeout entry is created before the call, so the continuation always finds it unless
        // the timeout already fired.
        int requestId = StartTimeoutCheck(requestIdString, onFailure);

        #pragma warning disable 4014
        // The continuation may run off the main thread, so callbacks go through the main thread
        // queue. Warning 4014 is for the task not being awaited.
        ParseCloud
            .CallFunctionAsync<Dictionary<string, object>>(requestIdString, args)
            .ContinueWith(t =>
        {
            StatusCode requestStatus = HasSucceeded(t, requestId, requestIdString);
            if(requestStatus == StatusCode.Success)
            {
                QueueForMainThread(() => { onSuccess(t.Result); });
            }
            else if (requestStatus != StatusCode.Timeout)
            {
                // a timed-out request's failure was reported by its timeout
                QueueForMainThread(() => { onFailure(requestStatus); });
            }
        });
        #pragma warning restore 4014
    }


    /// <summary>
    /// Given a task, a request id, and an optional descriptor, determines whether the task succeeded,
    /// and provides the status.
    /// </summary>
    /// <returns> The status code of the completed request. </returns>
    private StatusCode HasSucceeded(Task task, int requestId, string descriptor = "Unknown")
    {
        lock (timeoutStatusesLock) {
            // The timeout already fired and reported Timeout to onFailure, so this completion is
            // dropped.
            if (!timeoutStatuses.ContainsKey(requestId) || timeoutStatuses[requestId]) {
                QueueForMainThread(() =>
                                       {
                                           Debug.LogWarning(string.Format("Request ID: {0} has already timed out before this completion!", requestId));
                                       });

                return StatusCode.Timeout;
            }

            // Removing the entry under the lock makes the timeout coroutine exit without
            // reporting.
            timeoutStatuses.Remove(requestId);
        }

        if (task.IsFaulted)
        {
            QueueForMainThread(() =>
                                   {
                                       foreach (var e in task.Exception.InnerExceptions)
                                       {
                                           var parseException =
                                               e as ParseException;
                                           if (parseException != null)
                                               Debug.LogError(string.Format("{0} task failed - {1}", descriptor, parseException.Message));
                                       }
                                   });

            // A failure is classed by the last polled reachability.
            return InternetReachability != NetworkReachability.NotReachable
                   ? StatusCode.NetworkFailure
                   : StatusCode.NotConnected;
        }

        if (task.IsCanceled)
        {
            QueueForMainThread(() =>
                                   {
                                       Debug.LogError(string.Format("{0} task canceled???", descriptor));
                                   });

            return InternetReachability != NetworkReachability.NotReachable
                   ? StatusCode.NetworkFailure
                   : StatusCode.NotConnected;
        }

        return StatusCode.Success;
    }

    /// <summary>
    /// Starts a coroutine that determines when a request times out, and returns the id of the current request.
    /// </summary>
    /// <returns>The id of the started request</returns>
    /// <param name="requestIdString"> The request that this timeout is for.</param>
    /// <param name="onTimeout"> The callback to execute on timeout.</param>
    /// <param name="timeoutSeconds"> If needed, you can provide an additional
    /// parameter to specify the number of seconds to wait before the request times out</param>
    private int StartTimeoutCheck(string requestIdString, Action<StatusCode> onTimeout, float timeoutSeconds = -1f)
    {
        // Zero or negative means the default.
        if (timeoutSeconds <= 0)
            timeoutSeconds = DefaultTimeout;

        int requestId;

        lock(nextRequestIdLock)
        {
            // Ids start at 1 and are never reused.
            requestId = ++nextRequestId;
        }

        lock (timeoutStatusesLock) {
            timeoutStatuses[requestId] = false;
        }

        requestTimestamps[requestId] = DateTime.UtcNow;

        StartCoroutine(TimeoutCoroutine(requestId, onTimeout, timeoutSeconds));

        return requestId;
    }

    private IEnumerator TimeoutCoroutine(int requestId, Action<StatusCode> onTimeout, float timeoutSeconds)
    {
        yield return new WaitForSeconds(timeoutSeconds);

        lock (timeoutStatusesLock)
        {
            // Task completed already, but we still waited.
            if (!timeoutStatuses.ContainsKey(requestId))
                yield break;

            timeoutStatuses[requestId] = true;

            // Called on the main thread, while the lock is still held.
            onTimeout(StatusCode.Timeout);
        }
    }

    /// <summary>
    /// Any actions that need to run on the main thread, add to this queue.
    /// Queue here must be locked. 
    /// </summary>
    private void QueueForMainThread(Action mainThreadAction)
    {
        // Locks the queue itself, the same object Update locks.
        lock (mainThreadQueue)
        {
            mainThreadQueue.Enqueue(mainThreadAction);      
        }
    }
}
