/*
 * Fetches a lobby's asset bundle from the remote content server through Unity's versioned cache
 * and extracts the lobby background prefab from it. Load is a coroutine for the caller to run.
 * Afterwards LobbyBG holds the prefab, or stays null if the bundle did not load.
 */
using UnityEngine;
using System.Collections;
using DataUtils;
using Engine;

public class LobbyLoader
{

    public WWW Request { get; private set; }
    public GameObject LobbyBG { get; private set; }
    public LobbyConfig LobbyConfig { get; private set; }
    public AssetBundle Asset { get; private set; }
    
    public LobbyLoader(LobbyConfig lobbyConfig)
    {
        LobbyConfig = lobbyConfig;
    }
    
    public bool IsCached()
    {
        return Caching.IsVersionCached(this.GetAssetUrl(), LobbyConfig.Version);
    }
    
    public IEnumerator Load()
    {
        // Wait for caching
        while (!Caching.ready)
        {
            yield return null;
        }

        // This uses the same URL and version pair that IsCached checks.
        Request = WWW.LoadFromCacheOrDownload(this.GetAssetUrl(), LobbyConfig.Version);
        yield return Request;

        Asset = Request.assetBundle;

        if (Asset != null)
        {
            // The prefab name is the file name up to its first dot, so "beach.unity3d" becomes
            // "beach"; a name with no dot makes IndexOf return -1 and Substring throw.
            string prefabName = LobbyConfig.Filename.Substring(0, LobbyConfig.Filename.IndexOf("."));
            AssetBundleRequest prefabRequest = Asset.LoadAssetAsync(prefabName);
            yield return prefabRequest;

            LobbyBG = prefabRequest.asset as GameObject;
            // Unload(false) releases the bundle but keeps the assets already loaded, so LobbyBG
            // stays usable.
            Asset.Unload(false);
        }
    }

    public string GetAssetUrl()
    {
        return PlatformConstants.REMOTE_GAME_BASE + "/Content/" + PlatformConstants.GAME_VERSION + "/" + Util.GetPromoPlatform() + "/" + "Lobbies/" + LobbyConfig.Filename;

    }

}
