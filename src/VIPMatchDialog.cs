/*
 * Shows the fixed VIP match offer and logs a view on Start. OK logs a click, closes, then asks
 * UserManager for a support email tagged VIPMatch; the close button logs a cancel and closes.
 * Close unhooks both buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VIPMatchDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh BodyText;
	public tk2dUIItem OkButton;
	public tk2dUIItem CloseButton;

	private void Awake()
	{
		TitleText.text = "VIP MATCH";
		TitleText.Commit();

		BodyText.text = "VIP at another casino? Send us proof of your VIP status and we'll match it!";
		BodyText.Commit();

		OkButton.OnClick += OkButton_OnClick;
		CloseButton.OnClick += CloseButton_OnClick;
	}

	private void Start()
	{
		StatsManager.Instance.QuickEvent("vipMatchDialogView");
	}

	private void OkButton_OnClick()
	{
		StatsManager.Instance.QuickEvent("vipMatchDialogClick");
		// Closes first, so the dialog is gone before the email request.
		Close();
		UserManager.Instance.InvokeSupportEmail("VIPMatch");
	}

	private void CloseButton_OnClick()
	{
		StatsManager.Instance.QuickEvent("vipMatchDialogCancel");
		Close();
	}

	public override void Close()
	{
		OkButton.OnClick -= OkButton_OnClick;
		CloseButton.OnClick -= CloseButton_OnClick;
		base.Close();
	}
}
