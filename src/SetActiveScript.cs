/*
 * After WaitSeconds, sets Target active or inactive according to IsActive, once, if Target is
 * assigned.
 */
using UnityEngine;
using System.Collections;

public class SetActiveScript : MonoBehaviour {

	public bool IsActive;
	public GameObject Target;
	public float WaitSeconds;

	// Use this for initialization
	IEnumerator Start () 
	{
		yield return new WaitForSeconds (WaitSeconds);

		if(Target != null)
		{
			Target.SetActive(IsActive);
		}
	}

}
