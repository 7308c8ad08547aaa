/*
 * Runs the triple wheel round: Init labels each wheel from the machine's prize lists and arms the
 * spin button, one click spins every wheel to the result's indexes, and Landed shows the win. The
 * spun flag blocks a second spin and any spin before Init; Reset hides the button and sets spun
 * until Init clears it again.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The triple wheel: three wheels ("Wheel1".."Wheel3") spin together with SpinButton; the first shows
/// credits, the others multipliers and jackpots.
/// </summary>
public class TripleWheelBonusView : BaseBonusView
{
	public List<SpinningWheel> Wheels;
	public tk2dUIItem SpinButton;
	public tk2dTextMesh ResultText;

	private TripleWheelResult result;
	private Resource win;
	private bool spun;

	protected override string Title
	{
		get { return "TRIPLE WHEEL"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new TripleWheelBonusMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		if (Wheels == null)
		{
			Wheels = new List<SpinningWheel>();
		}
		SpinButton = MakeButton(SpinButton, "SpinButton", "Spin", SpinButton_OnClick);
		ResultText = MakeText(ResultText, "ResultText");
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		spun = true;
		SetText(ResultText, string.Empty);
		Show(SpinButton, false);
	}

	public void Init(TripleWheelResult result, Resource win, double bet)
	{
		this.result = result;
		this.win = win;
		spun = false;

		TripleWheelBonusMachine machine = Machine as TripleWheelBonusMachine;
		// Without a triple wheel machine no wheel is labelled, though the spin button is still
		// shown.
		List<List<BonusPrize>> wheels = machine != null ? machine.Wheels : new List<List<BonusPrize>>();
		for (int w = 0; w < wheels.Count; w++)
		{
			// Pads the list so index w exists before MakeWheel fills it.
			if (w >= Wheels.Count)
			{
				Wheels.Add(null);
			}
			Wheels[w] = MakeWheel(Wheels[w], "Wheel" + (w + 1));

			List<string> labels = new List<string>();
			foreach (BonusPrize prize in wheels[w])
			{
				// A label wins over a jackpot name, which wins over the plain value.
				if (!string.IsNullOrEmpty(prize.Label))
				{
					labels.Add(prize.Label);
				}
				else if (!string.IsNullOrEmpty(prize.Jackpot))
				{
					labels.Add(PrizeText(new Resource { Name = prize.Jackpot, Count = 1 }));
				}
				else
				{
					// The first wheel shows credits as value times bet, e.g. 5 at a bet of 100
					// reads as 500 credits; later wheels read x5.
					labels.Add(w == 0 ? Util.CreditFormat(prize.Value * bet) : "x" + prize.Value);
				}
			}
			FillWheel(Wheels[w], labels);
		}

		SetText(MessageText, "Spin the wheels!");
		SetText(ResultText, string.Empty);
		Show(SpinButton, true);
		Enable(SpinButton, true);
	}

	private void SpinButton_OnClick()
	{
		if (spun || result == null)
		{
			return;
		}
		spun = true;
		Enable(SpinButton, false);
		SetText(MessageText, "Round and round they go...");
		SpinWheels(Wheels, result.Indexes, Landed);
	}

	private void Landed()
	{
		Show(SpinButton, false);
		// A missing win shows as zero.
		double amount = win != null ? win.Count : 0;
		SetText(ResultText, Util.CreditFormat(amount) + "!");
		if (!string.IsNullOrEmpty(result.JackpotType))
		{
			ShowWin(PrizeText(new Resource { Name = result.JackpotType, Count = 1 }) + "! You won " + Util.CreditFormat(amount) + "!");
		}
		else
		{
			ShowWin(amount);
		}
	}
}
