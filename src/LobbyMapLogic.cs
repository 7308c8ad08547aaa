using UnityEngine;

/// <summary>
/// The map lobby: the machines' cards along a map, each opened from its pin; a card's play button opens its machine.
/// </summary>
public class LobbyMapLogic : LobbyBaseBehaviour
{
	public tk2dUIScrollableArea ScrollArea;

	public override tk2dUIScrollableArea BaseScrollArea
	{
		get
		{
			return ScrollArea;
		}
	}

	public override void Start()
	{
		base.Start();
		foreach (MapCard card in gameObject.GetComponentsInChildren<MapCard>(true))
		{
			card.OnPlayClicked += (sender, e) => TransitionToSlot(e.MachineName, e.LoadType, (DownloadableLobbyCard)sender, e.MachineLevel);
		}
	}
}
