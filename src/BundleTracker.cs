using UnityEngine;
using System.Collections.Generic;

// TO USE:  Attach to an empty GameObject.  Create a GUIText GameObject and assign it to this object's GUIText
// Property in the Inspector.

/**
	This is a temporary utility to show the player which bundle / app currently is being used, if we find there are
	frequent issues with the bundles not updating / downloading correctly.
*/
public class BundleTracker : MonoBehaviour
{
	private static Dictionary<string, int> trackedBundles;
	
	// Use this for initialization
	void Start ()
	{
		// With no GUIText there is nothing to draw, so the component disables itself.
		if (!GetComponent<GUIText>())
		{
			enabled = false;
			return;
		}
		// The text is filled in before hiding, so toggleVisible shows current bundle info.
		updateText();
		GetComponent<GUIText>().enabled = false;  // hide by default
	}

	public void updateText()
	{
		// Any other source leaves the material colour unchanged.
		switch (PreLobbyLogic.CONFIG_LOADED_FROM)
		{
			case "Web":
				GetComponent<GUIText>().material.color = Color.green;
				break;
			case "Disk":
				GetComponent<GUIText>().material.color = Color.white;
				break;
			case "App":
				GetComponent<GUIText>().material.color = Color.yellow;
				break;
		}

		// UserManager.Instance.User and its LastBundleConfig must already be set here.
		GetComponent<GUIText>().text = "Using Bundle " + PreLobbyLogic.CONFIG_LOADED_FROM + " version " + UserManager.Instance.User.LastBundleConfig.ConfigVersion;
	}
	
	public void toggleVisible()
	{
		GetComponent<GUIText>().enabled = !GetComponent<GUIText>().enabled;
	}
}
