/*
 * Hides a notification jewel until a stored per-key time has passed. Triggering it pushes that
 * time between 5 and 8 days ahead.
 */
using System;
using UnityEngine;

public class NotifJewel : MonoBehaviour
{
	
	public String DateTimeKey;

	// Use this for initialization
	void Start ()
	{
		if(UserManager.Instance.User.Dates.ContainsKey(DateTimeKey) && UserManager.Instance.User.Dates[DateTimeKey] > DateTime.UtcNow)
		{
			gameObject.SetActive(false);
		}

	}

	public void Trigger()
	{
		// The float range gives a fractional day count, so the jewel returns at any time in that
		// span.
		UserManager.Instance.User.Dates[DateTimeKey] = DateTime.UtcNow.AddDays(UnityEngine.Random.Range(5f, 8f));
		gameObject.SetActive(false);
	}

	

}
