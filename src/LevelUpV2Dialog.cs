/*
 * Announces a new level with its credit grant, the new maximum bet and any machine unlocked at
 * that level. Each line is hidden when it does not apply. Collect only closes the dialog, while
 * Play Now closes it and then raises OnGotoNewMachine. Closing always raises OnComplete once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;

public class LevelUpV2Dialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh LevelText;
	public tk2dTextMesh CreditsText;
	public tk2dTextMesh NewBetText;
	public tk2dTextMesh NewMachineText;
	public tk2dUIItem CollectButton;
	public tk2dUIItem PlayNowButton;

	public event EventHandler OnComplete;
	public event Action OnGotoNewMachine;

	private void Awake()
	{
		CollectButton.OnClick += CollectButton_OnClick;
		PlayNowButton.OnClick += PlayNowButton_OnClick;
	}

	public void Init(Level newLevel, bool hasNewBet, double newBet)
	{
		TitleText.text = "LEVEL UP!";
		TitleText.Commit();

		LevelText.text = string.Format("LEVEL {0}", newLevel.LevelNum);
		LevelText.Commit();

		CreditsText.text = "+" + Util.CreditFormat(newLevel.CreditGrant, false, false, Util.DecimalFormat.NoDecimals) + " CREDITS";
		CreditsText.Commit();
		// A grant of zero hides the credits line but still sets its text.
		CreditsText.gameObject.SetActive(newLevel.CreditGrant > 0);

		NewBetText.text = string.Format("NEW MAX BET: {0}", Util.CreditFormat(newBet, false, false, Util.DecimalFormat.NoDecimals));
		NewBetText.Commit();
		NewBetText.gameObject.SetActive(hasNewBet);

		BundleDescription newMachine = null;
		User user = UserManager.Instance.User;
		if (user != null && user.LastBundleConfig != null && user.LastBundleConfig.Bundles != null)
		{
			// The unlocked machine is the first bundle whose unlock level equals the new level
			// number. Without a user or bundle config, none is found.
			newMachine = user.LastBundleConfig.Bundles.Find(b => b.Level == newLevel.LevelNum);
		}

		if (newMachine != null)
		{
			NewMachineText.text = string.Format("NEW MACHINE UNLOCKED: {0}", newMachine.Name);
			NewMachineText.Commit();
		}
		NewMachineText.gameObject.SetActive(newMachine != null);
		// Play Now is offered only when a machine unlocks at this level, since that machine is
		// what it leads to.
		PlayNowButton.gameObject.SetActive(newMachine != null);
	}

	private void CollectButton_OnClick()
	{
		Close();
	}

	private void PlayNowButton_OnClick()
	{
		Close();

		if (OnGotoNewMachine != null)
		{
			OnGotoNewMachine();
		}
	}

	public override void Close()
	{
		CollectButton.OnClick -= CollectButton_OnClick;
		PlayNowButton.OnClick -= PlayNowButton_OnClick;

		base.Close();

		if (OnComplete != null)
		{
			// The handler is copied and cleared before it is called, so it runs at most once even
			// if Close is reached again.
			EventHandler onComplete = OnComplete;
			OnComplete = null;
			onComplete(this, EventArgs.Empty);
		}
	}
}
