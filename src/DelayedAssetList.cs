/*
 * Holds the shared lists of sprite collections, fonts and shaders that the Delayed setup
 * components read. It is found or created on first access and kept across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;
public class DelayedAssetList : MonoBehaviour {
	
	public List<tk2dSpriteCollectionData> Collections;
	public List<tk2dFontData> Fonts;
	public List<Shader> Shaders;
	
	private static DelayedAssetList instance;
	public static DelayedAssetList Instance{
		get{
			if(instance==null){
				instance = FindObjectOfType(typeof(DelayedAssetList)) as DelayedAssetList;
				if(instance==null){
					instance = new GameObject("DelayedAssetList").AddComponent<DelayedAssetList>();
				}
			}
			return instance;
		}
	}
	
	/// <summary>
	/// A second copy destroys itself so the first instance stays the only one.
	/// </summary>
	void Awake(){
		if(instance!=null && instance!=this){
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	void Start(){
		DontDestroyOnLoad(gameObject);
	}
	

}
