/*
 * Fills the machine level-up dialog's texts from Init's arguments and logs a view event; the
 * collect button closes the dialog.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MachineLevelUpDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh MachineText;
	public tk2dTextMesh LevelText;
	public tk2dTextMesh CreditsText;
	public tk2dTextMesh DailyBonusText;
	public tk2dUIItem CollectButton;

	private void Awake()
	{
		// Hooked once in Awake; the handler unhooks itself before closing, so a second click
		// cannot call Close again.
		CollectButton.OnClick += CollectButton_OnClick;
	}

	public void Init(string machine, int machineLevel, double grantedCredits, double dailyBonusAmount)
	{
		TitleText.text = "MACHINE LEVEL UP!";
		// Each tk2dTextMesh is committed after its text is set, so the change is drawn.
		TitleText.Commit();

		MachineText.text = machine;
		MachineText.Commit();

		LevelText.text = string.Format("LEVEL {0}", machineLevel);
		LevelText.Commit();

		CreditsText.text = "+" + Util.CreditFormat(grantedCredits, false, false, Util.DecimalFormat.NoDecimals);
		CreditsText.Commit();

		DailyBonusText.text = string.Format("Daily bonus reward is now {0}", Util.CreditFormat(dailyBonusAmount, false, false, Util.DecimalFormat.NoDecimals));
		DailyBonusText.Commit();

		// Logged each time Init runs, with the machine name and level.
		StatsManager.Instance.LogEvent("machineLevelUpDialogView", new Dictionary<string, object>() { { "machine", machine }, { "level", machineLevel } });
	}

	private void CollectButton_OnClick()
	{
		CollectButton.OnClick -= CollectButton_OnClick;
		Close();
	}
}
