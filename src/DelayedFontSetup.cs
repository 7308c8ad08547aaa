/*
 * On Awake, gives this text mesh the shared font named FontName plus "data", then commits it.
 */
using UnityEngine;

public class DelayedFontSetup : MonoBehaviour {

	public string FontName;

	void Awake () {
		foreach(tk2dFontData d in DelayedAssetList.Instance.Fonts){
			if(d.name == FontName+"data"){
				GetComponent<tk2dTextMesh>().font = d;
				GetComponent<tk2dTextMesh>().Commit();
				break;
			}
		}
	}
}
