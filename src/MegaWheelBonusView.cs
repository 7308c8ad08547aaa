/*
 * A one-spin wheel bonus whose result is fixed before the spin: Init receives the stop index and
 * the win, labels the slices and shows the spin button. The spin only animates the wheel to that
 * stop, then shows the win. The spun flag limits each Init to one spin, and Reset sets it, so
 * nothing spins until Init is called.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// The mega wheel: credit and jackpot slices ("Wheel", slices "Slice1".."SliceN"); the player spins it
/// once with SpinButton.
/// </summary>
public class MegaWheelBonusView : BaseBonusView
{
	public SpinningWheel Wheel;
	public tk2dUIItem SpinButton;
	public tk2dTextMesh ResultText;

	private int stop;
	private Resource win;
	private string jackpot;
	private bool spun;

	protected override string Title
	{
		get { return "MEGA WHEEL"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new MegaWheelBonusMachine(BonusOf(slot));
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
		spun = true;
		SetText(ResultText, string.Empty);
		Show(SpinButton, false);
	}

	public void Init(int index, Resource win, List<double> payouts, double bet)
	{
		stop = index;
		this.win = win;
		spun = false;

		List<BonusPrize> prizes = Machine != null ? Machine.Prizes : new List<BonusPrize>();
		// The prize at the stop names its jackpot, if it has one; an index outside the prize list
		// gives none.
		jackpot = index >= 0 && index < prizes.Count ? prizes[index].Jackpot : string.Empty;

		List<string> labels = new List<string>();
		// One label per payout, not per prize: the prize's own label first, then its jackpot's
		// name, otherwise the payout as credits. Payouts beyond the prize list always show as
		// credits.
		for (int i = 0; i < payouts.Count; i++)
		{
			BonusPrize prize = i < prizes.Count ? prizes[i] : null;
			if (prize != null && !string.IsNullOrEmpty(prize.Label))
			{
				labels.Add(prize.Label);
			}
			else if (prize != null && !string.IsNullOrEmpty(prize.Jackpot))
			{
				labels.Add(PrizeText(new Resource { Name = prize.Jackpot, Count = 1 }));
			}
			else
			{
				labels.Add(Util.CreditFormat(payouts[i]));
			}
		}
		FillWheel(Wheel, labels);

		SetText(MessageText, "Spin the mega wheel!");
		SetText(ResultText, string.Empty);
		Show(SpinButton, true);
		Enable(SpinButton, true);
	}

	private void SpinButton_OnClick()
	{
		if (spun)
		{
			return;
		}
		// Set before the spin starts, so clicks during the spin are ignored.
		spun = true;
		Enable(SpinButton, false);
		SetText(MessageText, "Round and round it goes...");
		SpinWheels(new List<SpinningWheel> { Wheel }, new List<int> { stop }, Landed);
	}

	private void Landed()
	{
		Show(SpinButton, false);
		// A missing win shows as zero.
		double amount = win != null ? win.Count : 0;
		SetText(ResultText, Util.CreditFormat(amount) + "!");
		// A jackpot stop names the jackpot in the win text, along with the amount.
		if (!string.IsNullOrEmpty(jackpot))
		{
			ShowWin(PrizeText(new Resource { Name = jackpot, Count = 1 }) + "! You won " + Util.CreditFormat(amount) + "!");
		}
		else
		{
			ShowWin(amount);
		}
	}
}
