/*
 * A dialog for the VIP lounge that logs a view with the caller's source. Its buy button closes
 * every dialog and sends the user to the lobby. Closing it logs again and unhooks both buttons.
 */
using System.Collections.Generic;
using UnityEngine;


public class VIPLoungeDialog : DialogView
{
	
	public string Source;
	
	public tk2dUIItem BuyButton;
	public tk2dUIItem CloseButton;
	
	void Start()
	{
		if (BuyButton != null) {
			BuyButton.OnClick += BuyButton_OnClick;
		}
		
		if (CloseButton != null) {
			CloseButton.OnClick += CloseButton_OnClick;
		}
	}
	
	void Awake()
	{
		// Set in Awake, which runs ahead of Start.
		animateIn = true;
	}
	
	public void init(string source)
	{
		Source = source;
		StatsManager.Instance.LogEvent("VIPLoungeDialogView", new Dictionary<string, object>() { {"Source", Source} } );	
	}
	
	void CloseButton_OnClick ()
	{
		Close();
	}
	
	void BuyButton_OnClick ()
	{
		StatsManager.Instance.LogEvent("vipLobbyEnterClick", new Dictionary<string, object>() { {"source", "VIPLoungeDialog"} } );
		UILogic uiLogic = (UILogic) FindObjectOfType(typeof(UILogic));
		uiLogic.DialogManager.CloseAllDialogs();
		
		// CurrentLobby is set to -1 before leaving; without a slot machine UI the LobbyLoader
		// scene is loaded, otherwise UILogic handles the return to the lobby.
		UserManager.Instance.User.CurrentLobby = -1;

        if (uiLogic.CurrentSlotMachineUI == null)
        {
            Application.LoadLevel("LobbyLoader");

        }
        else
        {
            uiLogic.GotoLobby();
        }
	}
	
	public override void Close()
	{
		StatsManager.Instance.LogEvent("VIPLoungeDialogClose", new Dictionary<string, object>() { {"Source", Source} } );	
		// Both handlers are removed before base.Close, undoing the subscriptions made in Start.
		if (BuyButton != null) {
			BuyButton.OnClick -= BuyButton_OnClick;
		}
		if (CloseButton != null) {
			CloseButton.OnClick -= CloseButton_OnClick;
		}
		base.Close();
	}
	
}
