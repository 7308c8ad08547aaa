using UnityEngine;
using System.Collections;

public class RemoteMachine : RemoteAsset
{
    public Engine.BundleDescription Bundle { get; set; }
    public GameObject Machine { get; set; }

    public override IEnumerator Process()
    {
        AssetBundle assetBundle = WWW.assetBundle;

        // if the bundle's name is empty, the bundle was built using a built-in Unity method to build them all, 
        // that method does not support passing in a mainAsset. So we search for the prefab ourselves.

        if (string.IsNullOrEmpty(Bundle.Name))
        {
            Machine = assetBundle.mainAsset as GameObject;
        }
        else
        {
            // The asset name must equal Bundle.Name; Machine ends up null if that asset is missing
            // or is not a GameObject.
            AssetBundleRequest request = assetBundle.LoadAssetAsync(Bundle.Name);

            yield return request;
            Machine = request.asset as GameObject;
        }
    }
}
