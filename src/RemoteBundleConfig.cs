using UnityEngine;
using System.Collections;

public class RemoteBundleConfig : RemoteAsset
{
    public override IEnumerator Process()
    {
        yield break;
    }
}
