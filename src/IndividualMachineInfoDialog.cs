/*
 * Fills a machine's info dialog from its SlotConfig: the title, an image named after the machine
 * plus "_info", and one text line per feature found. Pressing Play raises OnPlayClicked and then
 * closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Engine;

public class IndividualMachineInfoDialog : DialogView
{
	public tk2dTextMesh TitleText;
	public tk2dTextMesh InfoText;
	public tk2dSprite InfoImage;
	public tk2dUIItem PlayButton;
	public tk2dUIItem CloseButton;

	public event Action OnPlayClicked;

	private void Awake()
	{
		PlayButton.OnClick += PlayButton_OnClick;
		CloseButton.OnClick += PlayButton_OnClick;
	}

	public void Init(SlotConfig config)
	{
		TitleText.text = config.Name;
		TitleText.Commit();

		// The sprite must exist in the collection under exactly the machine name followed by
		// "_info".
		InfoImage.SetSprite(config.Name + "_info");

		List<string> lines = new List<string>();
		// With no paylines list the count is zero, and the lines entry is left out. One payline
		// reads "1 LINE".
		int paylines = config.Paylines != null ? config.Paylines.Count : 0;
		if (paylines > 0)
		{
			lines.Add(string.Format("{0} {1}", paylines, paylines == 1 ? "LINE" : "LINES"));
		}

		if (config.Symbols != null)
		{
			// One wild symbol is enough to add the wild line, and it is added once whatever the
			// number of wilds.
			if (config.Symbols.Any(s => s.IsWild))
			{
				lines.Add("WILDS substitute for all standard symbols");
			}
		}

		if (config.Payouts != null)
		{
			if (config.Payouts.Any(p => p.RewardType == Payout.FreeSpinReward))
			{
				lines.Add("FREE SPINS feature");
			}
			if (config.Payouts.Any(p => p.RewardType == Payout.BonusReward))
			{
				lines.Add("BONUS GAME feature");
			}
		}

		// Each found feature appears on its own text row; if none is found, the text is empty.
		InfoText.text = string.Join("\n", lines.ToArray());
		InfoText.Commit();
	}

	private void PlayButton_OnClick()
	{
		if (OnPlayClicked != null)
		{
			OnPlayClicked();
		}

		Close();
	}

	public override void Close()
	{
		PlayButton.OnClick -= PlayButton_OnClick;
		CloseButton.OnClick -= PlayButton_OnClick;
		base.Close();
	}
}
