/*
 * Keeps the downloaded image as Texture; Dispose drops that reference, then disposes the WWW
 * through the base class.
 */
using UnityEngine;
using System.Collections;

public class RemoteTexture : RemoteAsset
{
    public Texture2D Texture { get; set; }

    public override IEnumerator Process()
    {
        Texture = WWW.texture;
        yield return null;
    }

    public override void Dispose()
    {
        Texture = null;

        base.Dispose();
    }
}
