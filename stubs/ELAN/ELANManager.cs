// Stand-in for ELANManager (ELAN local notifications plug-in): the id of the notification the game was opened from (none, here).
using UnityEngine;

public static class ELANManager
{
	private static int notifId;

	/// <summary>0: the game was not opened from a notification.</summary>
	public static int GetNotifID()
	{
		return notifId;
	}

	public static void ClearNotifID()
	{
		notifId = 0;
		Debug.Log("ELAN: notification id cleared");
	}
}
