/*
 * Spawns a copy of the VFX prefab whenever this object is enabled, using the prefab's position as
 * a local offset under this object, or under its parent when World is set. The copy is destroyed
 * when this object is disabled.
 */
using UnityEngine;

public class SpawnVFXScript : MonoBehaviour
{
	#region Variables
	
	public GameObject VFX;			
	public bool World = false;
	GameObject effect;
	
	#endregion
	
	#region Private Methods-Events
	
	private void OnEnable()
	{
		if( VFX != null)
		{
			Vector3 pos = VFX.transform.position;
			
			effect = (GameObject)Instantiate(VFX);
		
			if(!World)
			{
				effect.transform.parent = transform;
			
			} else
			{
				effect.transform.parent = transform.parent;
			}
			
			effect.transform.localPosition = pos;
		}
	}
	
	private void OnDisable()
	{
		if(VFX != null)
		{
			Destroy(effect);
		}
	}
	
	#endregion
}
