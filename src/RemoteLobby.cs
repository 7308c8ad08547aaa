/*
 * Lobby download: Process loads the prefab named by Config.Filename from the bundle, keeps it in
 * LobbyPrefab and unloads the bundle without the prefab. With Config null it does nothing.
 */
using UnityEngine;
using System.Collections;

public class RemoteLobby : RemoteAsset
{
    public Engine.LobbyConfig Config { get; set; }
    public GameObject LobbyPrefab { get; set; }

    public RemoteLobby()
    {

    }

    public override IEnumerator Process()
    {
        if (Config != null)
        {
            // Cut at the first dot, so "Main.bundle" names the prefab "Main".
            string prefabName = Config.Filename.Substring(0, Config.Filename.IndexOf("."));

            AssetBundle bundle = WWW.assetBundle;

            AssetBundleRequest bundleRequest = bundle.LoadAssetAsync(prefabName);

            yield return bundleRequest;

            LobbyPrefab = bundleRequest.asset as GameObject;

            // Unload bundle, but not the prefab object.
            bundle.Unload(false);
        }
    }

    public override void Dispose()
    {
        LobbyPrefab = null;
        Config = null;

        base.Dispose();
    }
}
