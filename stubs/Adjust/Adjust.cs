// Stand-in for com.adjust.sdk.Adjust (Adjust attribution SDK): logs each tracked event.
using UnityEngine;

namespace com.adjust.sdk
{
	public static class Adjust
	{
		public static void trackEvent(AdjustEvent adjustEvent)
		{
			Debug.Log("Adjust: track event " + adjustEvent.Describe());
		}
	}
}
