/*
 * Base for one download: RemoteAssetManager sets WWW, waits for it, then runs the subclass's
 * Process coroutine. CompareTo orders ascending by Priority, so the sorted queue's tail, which is
 * taken first, holds the highest priority.
 */
using UnityEngine;
using System.Collections;
using System;

public abstract class RemoteAsset : IDisposable, IComparable<RemoteAsset>
{
    public string Url { get; set; }
    public int Version { get; set; }
    public int Priority { get; set; }

    public int RetryCount { get; set; }

    public WWW WWW { get; set; }
    public Action<RemoteAsset> OnComplete { get; set; }

    public bool IsCached()
    {
        return Caching.IsVersionCached(Url, Version);
    }

    public abstract IEnumerator Process();

    public virtual void Dispose()
    {
        WWW.Dispose();
    }

    public int CompareTo(RemoteAsset other)
    {
        return Priority.CompareTo(other.Priority);
    }
}
