/*
 * Parses the downloaded text with MiniJSON into Data, which is left null when the text is not a
 * JSON object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RemoteJSON : RemoteAsset
{
    public Dictionary<string, object> Data { get; private set; }

    public override IEnumerator Process()
    {
        Data = MiniJSON.Json.Deserialize(WWW.text) as Dictionary<string, object>;
        yield return null;
    }
}
