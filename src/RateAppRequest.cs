/*
 * Dialog asking the user to leave a store review. OK raises OnOKButton and then closes, while the
 * close button logs a cancel event and raises OnClose before closing, so an owner subscribed to
 * both hears only one of them per click.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Engine;

public class RateAppRequest : DialogView 
{
	// Inspector references
	public tk2dUIItem CloseButton;
	public tk2dUIItem OKButton;
	
	public tk2dTextMesh TextContent1;
	public tk2dTextMesh TextContent2;
	
	public event Action OnClose;
	public event Action OnOKButton;
	
	private void Start()
	{
		// Register event handlers
		CloseButton.OnClick += CloseButton_OnClick;	
		OKButton.OnClick += OKButton_OnClick;	
		
		// Initialize the text
		TextContent1.text = GameStrings.RateAppRequestText1;
		TextContent1.Commit();
		
		TextContent2.text = GameStrings.RateAppRequestText2;
		TextContent2.Commit();
	}
	
	private void OKButton_OnClick()
	{
		if (OnOKButton != null)
		{
			OnOKButton();
		}
		
		Close();
	}
	
	private void CloseButton_OnClick()
	{
		StatsManager.Instance.LogEvent("reviewRequestDialogCancel", StatsManager.Instance.BuildPlayerStateStats());
		
		if (OnClose != null)
		{
			OnClose();
		}
		Close();
	}
	
}
