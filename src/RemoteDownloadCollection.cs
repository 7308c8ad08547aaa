/*
 * Tracks a batch of downloads. Add chains OnAssetLoaded onto each asset's OnComplete, which
 * RemoteAssetManager fires once when a load ends, failed or not, so DidComplete means all
 * finished, not all succeeded. IsDownloading turns false on completion or after the timeout, which
 * is ten minutes by default.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RemoteDownloadCollection
{
    List<RemoteAsset> Assets { get; set; }
    DateTime TimeoutDate { get; set; }

    public List<RemoteAsset> LoadedAssets { get; set; }

    public RemoteDownloadCollection(TimeSpan? timeout = null)
    {
        if (timeout == null)
        {
            TimeoutDate = DateTime.Now + TimeSpan.FromMinutes(10.0);
        }
        else
        {
            TimeoutDate = DateTime.Now + timeout.Value;
        }

        Assets = new List<RemoteAsset>();
        LoadedAssets = new List<RemoteAsset>();
    }

    public void Add(RemoteAsset asset)
    {
        asset.OnComplete += OnAssetLoaded;
        Assets.Add(asset);
    }

    void OnAssetLoaded(RemoteAsset asset)
    {
        LoadedAssets.Add(asset);
    }

    public bool IsDownloading
    {
        get
        {
            return DateTime.Now < TimeoutDate && !DidComplete();
        }
    }

    public bool DidComplete()
    {
        return LoadedAssets.Count >= Assets.Count;
    }
}
