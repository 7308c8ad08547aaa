/*
 * On click, searches every lobby card for the first one whose MachineName equals machineName and
 * forwards the click to it with friendlyName; if none matches, it only writes a log line.
 */
using UnityEngine;

public class MachineCarouselLogic : MonoBehaviour 
{
	public string machineName = string.Empty;
	public string friendlyName = string.Empty;
	public tk2dUIItem Button;

	// Use this for initialization
	void Start () 
	{
		Button.OnClick += () => 
		{
			LobbyCard[] cards = GameObject.FindObjectsOfType<LobbyCard>();
			
			foreach ( LobbyCard card in cards )
			{
				if ( card.MachineName == this.machineName )
				{
					card.OnClickExternal(friendlyName);
					return;
				}
			}

			Debug.Log("couldn't find machine " + machineName );
		};
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
