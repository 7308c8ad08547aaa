/*
 * Lights a lobby map pin once the player reaches its Level, after a delay that grows with that
 * Level.
 */
using UnityEngine;
using System.Collections;

public class MapDot : MonoBehaviour {
	public int Level;

	// Use this for initialization
	void Start () {
		StartCoroutine(AnimateDelay());
	
	}
	
	private IEnumerator AnimateDelay()
	{
		float timescale = .5f;
		if ( UserManager.Instance.User.Level.LevelNum > 5 )
		{
			// Above level 5 the step shrinks, so the player's own pin lights at 5 s.
			timescale = 5f / ((float)UserManager.Instance.User.Level.LevelNum);
		}
		yield return new WaitForSeconds( Level * timescale);
		
		if( UserManager.Instance.User.Level.LevelNum >= Level )
		{
			GetComponent<tk2dSprite>().SetSprite("lobby_pin_light");
		}
		
		yield return null;
	}
}
