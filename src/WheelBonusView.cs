/*
 * A bonus view for a prize wheel. InitSteps takes a queue of results decided in advance and the
 * wheel positions, labels each slice, and enables SpinButton. Each click takes one result and
 * spins the wheel to its index. Landed adds the winning times the bet to a running total, and
 * re-enables the button while results remain. Once the queue is empty it shows the total as the
 * win. The spinning flag blocks clicks while the wheel turns.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The prize wheel: the player spins the wheel ("Wheel", slices "Slice1".."SliceN") with SpinButton, once
/// for each spin of the game (a spin-again slice gives another).
/// </summary>
public class WheelBonusView : BaseBonusView
{
	public SpinningWheel Wheel;
	public tk2dUIItem SpinButton;
	public tk2dTextMesh ResultText;

	private Queue<WheelResult> results = new Queue<WheelResult>();
	private bool spinning;
	private double bet;
	private double total;

	protected override string Title
	{
		get { return "WHEEL OF FORTUNE"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new WheelBonusMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		Wheel = MakeWheel(Wheel, "Wheel");
		SpinButton = MakeButton(SpinButton, "SpinButton", "Spin", SpinButton_OnClick);
		ResultText = MakeText(ResultText, "ResultText");
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		results.Clear();
		spinning = false;
		total = 0;
		SetText(ResultText, string.Empty);
		Show(SpinButton, false);
	}

	public void InitSteps(Queue<WheelResult> results, List<WheelPosition> positions)
	{
		// The queue is copied, so taking results here leaves the caller's queue as it was. The bet
		// is read once, so labels and winnings both use the bet in force at this call.
		this.results = new Queue<WheelResult>(results);
		bet = UserManager.Instance.User.BetAmount;
		total = 0;
		spinning = false;

		List<string> labels = new List<string>();
		foreach (WheelPosition position in positions)
		{
			if (!string.IsNullOrEmpty(position.Label))
			{
				labels.Add(position.Label);
			}
			else
			{
				// A position without a label shows its value scaled by the bet. For example, value
				// 5 at a bet of 200 formats 1000.
				labels.Add(position.SpinAgain ? "SPIN AGAIN" : Util.CreditFormat(position.Value * bet));
			}
		}
		FillWheel(Wheel, labels);

		SetText(MessageText, "Spin the wheel!");
		SetText(ResultText, string.Empty);
		Show(SpinButton, true);
		Enable(SpinButton, true);
	}

	private void SpinButton_OnClick()
	{
		if (spinning || results.Count == 0)
		{
			return;
		}

		WheelResult result = results.Dequeue();
		spinning = true;
		Enable(SpinButton, false);
		SetText(ResultText, string.Empty);
		SetText(MessageText, "Round and round it goes...");
		SpinWheels(new List<SpinningWheel> { Wheel }, new List<int> { result.Index }, () => Landed(result));
	}

	private void Landed(WheelResult result)
	{
		spinning = false;
		// A spin-again result adds nothing to the total; the extra spin is simply the next queued
		// result.
		if (result.SpinAgain)
		{
			SetText(ResultText, "SPIN AGAIN!");
		}
		else
		{
			total += result.Winning * bet;
			SetText(ResultText, Util.CreditFormat(result.Winning * bet) + "!");
		}

		if (results.Count > 0)
		{
			SetText(MessageText, "Spin again!");
			Enable(SpinButton, true);
		}
		else
		{
			Show(SpinButton, false);
			ShowWin(total);
		}
	}
}
