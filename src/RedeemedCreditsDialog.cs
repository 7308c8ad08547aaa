/*
 * Thanks the player for watching and shows the credits earned, without decimals. The Collect
 * button only closes the dialog, and OnClose handlers run once, since they are cleared before
 * being called.
 */
using System;
using UnityEngine;

public class RedeemedCreditsDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh CreditsText;
	public tk2dUIItem CollectButton;

	public event Action OnClose;

	private void Awake()
	{
		CollectButton.OnClick += CollectButton_OnClick;
	}

	public void Init(float credits)
	{
		TitleText.text = "THANKS FOR WATCHING!";
		TitleText.Commit();

		CreditsText.text = string.Format("You earned {0} credits!", Util.CreditFormat(credits, false, false, Util.DecimalFormat.NoDecimals));
		CreditsText.Commit();
	}

	private void CollectButton_OnClick()
	{
		Close();
	}

	public override void Close()
	{
		CollectButton.OnClick -= CollectButton_OnClick;

		base.Close();

		if (OnClose != null)
		{
			Action onClose = OnClose;
			OnClose = null;
			onClose();
		}
	}
}
