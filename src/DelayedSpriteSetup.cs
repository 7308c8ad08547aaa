/*
 * On Awake, sets this sprite to SpriteName from the first shared collection named CollectionName;
 * if no collection matches, the sprite is left unchanged.
 */
using UnityEngine;
public class DelayedSpriteSetup : MonoBehaviour {

	public string CollectionName;
	public string SpriteName;
		
		
	void Awake () {
		foreach(tk2dSpriteCollectionData d in DelayedAssetList.Instance.Collections){
			if(d.spriteCollectionName == CollectionName){
				GetComponent<tk2dSprite>().SetSprite(d, SpriteName);
				break;
			}
		}
	}
}
