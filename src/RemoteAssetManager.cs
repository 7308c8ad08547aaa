using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RemoteAssetManager
{
    List<RemoteAsset> OutgoingQueue = new List<RemoteAsset>();
    Dictionary<string, RemoteAsset> PendingRequests = new Dictionary<string, RemoteAsset>();
    List<RemoteAsset> InFlight = new List<RemoteAsset>();
    static int ConcurrentRequests = 6;

    public T Load<T>(string url, int version = 0, int priority = 10) where T : RemoteAsset, new()
    {
        if (PendingRequests.ContainsKey(url))
        {
            return PendingRequests[url] as T;
        }

        T request = new T() { Url = url, Version = version, Priority = priority };

        PendingRequests.Add(url, request);

        OutgoingQueue.Add(request);
        OutgoingQueue.Sort();

        UnityRunner.Instance.QueueAction(ProcessQueue);

        return request;
    }

    public RemoteLobby LoadLobby(Engine.LobbyConfig config)
    {
        string url = PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + Util.GetPromoPlatform() + "/Lobbies/" + config.Filename;
        int version = config.Version;

        RemoteLobby lobbyPrefab = Load<RemoteLobby>(url, version);
        lobbyPrefab.Config = config;

        return lobbyPrefab;
    }

    public RemoteMachine LoadMachine(Engine.BundleDescription bundle)
    {
        string url = GetBundleUrl(bundle);
        int version = bundle.Version;

        RemoteMachine asset = Load<RemoteMachine>(url, version);
        asset.Bundle = bundle;

        return asset;
    }

    static string GetPlatformFolder()
    {
        string platform = "Android/";
#if (UNITY_IOS && !UNITY_EDITOR)
        platform = "iOS/";
#endif

        return platform;
    }

    public static string GetPlatformUrl(string file)
    {
        string platformFolder = GetPlatformFolder();
        return PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + platformFolder + file;
    }

    public static string GetBundleUrl(Engine.BundleDescription bundle)
    {
        string platformFolder = GetPlatformFolder();
        return bundle.GetURL(platformFolder, PlatformConstants.GAME_VERSION + "/");
    }

    public static string GetLobbyCardUrl(Engine.BundleDescription bundle, Engine.CardSize cardSize)
    {
        string url = GetBundleUrl(bundle);
        url = url.Substring(0, url.Length - (bundle.FileName.Length + GetPlatformFolder().Length));
        url += "LobbyCards/";

        if (cardSize == Engine.CardSize.Tall)
        {
            return url + bundle.Name + "Tall.png";
        }
        else
        {
            return url + bundle.Name + ".png";
        }
    }

    void ProcessQueue()
    {
        while (OutgoingQueue.Count > 0 && InFlight.Count < ConcurrentRequests)
        {
            int index = OutgoingQueue.Count - 1;
            RemoteAsset request = OutgoingQueue[index];
            OutgoingQueue.RemoveAt(index);

            InFlight.Add(request);

            UnityRunner.Instance.StartCoroutine(LoadAsset(request));
        }
    }

    IEnumerator LoadAsset(RemoteAsset request)
    {
        // asset bundles (machines, lobbies) come through Unity's cache by version; it holds nothing else (pictures, text)
        request.WWW = request is RemoteMachine || request is RemoteLobby ? WWW.LoadFromCacheOrDownload(request.Url, request.Version) : new WWW(request.Url);

        yield return request.WWW;

        if (!string.IsNullOrEmpty(request.WWW.error))
        {
            Debug.LogWarning(request.WWW.error + " for " + request.Url);
        }
        else
        {
            yield return UnityRunner.Instance.StartCoroutine(request.Process());
        }

        InFlight.Remove(request);
        PendingRequests.Remove(request.Url);

        if (request.OnComplete != null)
        {
            request.OnComplete(request);
            request.OnComplete = null;
        }

        ProcessQueue();
    }
}
