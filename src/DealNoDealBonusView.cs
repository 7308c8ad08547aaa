/*
 * Screen for a deal-or-no-deal bonus driven by its DealNoDealBonusMachine. SetOfferInfo shows the
 * range and a Start button, and OnBegin asks for offers; each SetCurrentOffer shows Deal and,
 * while more than one try remains, No Deal. The choice comes back through OnTakeDeal or
 * OnPassDeal, and CompleteBonus hides the buttons and shows the win. The deciding flag lets only
 * one answer through per offer.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// Deal or no deal: the banker makes offers; the player takes one (DealButton) or hopes for a better one
/// (NoDealButton). The last offer can only be taken, and is taken for him when he waits.
/// </summary>
public class DealNoDealBonusView : BaseBonusView, IDealOrNoDealBonusView
{
	public tk2dUIItem StartButton;
	public tk2dUIItem DealButton;
	public tk2dUIItem NoDealButton;
	public tk2dTextMesh OfferText;
	public tk2dTextMesh RangeText;
	public tk2dTextMesh HistoryText;
	/// <summary>
	/// Seconds the final offer waits before it is taken automatically.
	/// </summary>
	public float FinalOfferTime = 3.0f;

	public event Action OnBegin;
	public event Action OnTakeDeal;
	public event Action OnPassDeal;

	private bool started;
	private bool deciding;
	/// <summary>
	/// Offers left including the current one, as given by the last SetCurrentOffer; No Deal is
	/// refused at 1.
	/// </summary>
	private int triesLeft;
	/// <summary>
	/// Every offer shown since Reset; all but the last are listed as turned down.
	/// </summary>
	private List<double> offers = new List<double>();

	protected override string Title
	{
		get { return "DEAL OR NO DEAL"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new DealNoDealBonusMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		StartButton = MakeButton(StartButton, "StartButton", "Start", StartButton_OnClick);
		DealButton = MakeButton(DealButton, "DealButton", "Deal", DealButton_OnClick);
		NoDealButton = MakeButton(NoDealButton, "NoDealButton", "No Deal", NoDealButton_OnClick);
		OfferText = MakeText(OfferText, "OfferText");
		RangeText = MakeText(RangeText, "RangeText");
		HistoryText = MakeText(HistoryText, "HistoryText");
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		started = false;
		deciding = false;
		if (offers == null)
		{
			offers = new List<double>();
		}
		offers.Clear();
		SetText(OfferText, string.Empty);
		SetText(RangeText, string.Empty);
		SetText(HistoryText, string.Empty);
		Show(StartButton, false);
		Show(DealButton, false);
		Show(NoDealButton, false);
	}

	public void SetOfferInfo(double low, double high, int tries)
	{
		started = false;
		SetText(RangeText, "Offers from " + Util.CreditFormat(low) + " to " + Util.CreditFormat(high));
		SetText(MessageText, "The banker will make you up to " + tries + " offers. Take one, or hope for a better one!");
		Show(StartButton, true);
	}

	public void SetCurrentOffer(double value, int tries)
	{
		triesLeft = tries;
		deciding = true;
		offers.Add(value);
		SetText(OfferText, "The banker offers " + Util.CreditFormat(value));
		SetLabel(DealButton, "Deal " + Util.CreditFormat(value));
		Show(DealButton, true);

		List<string> earlier = new List<string>();
		// Stops one short so the offer on screen is not listed; e.g. after offers 100, 150 and
		// 120, only the first two appear as turned down.
		for (int i = 0; i < offers.Count - 1; i++)
		{
			earlier.Add(Util.CreditFormat(offers[i]));
		}
		SetText(HistoryText, earlier.Count > 0 ? "Turned down: " + string.Join(", ", earlier.ToArray()) : string.Empty);

		if (tries > 1)
		{
			SetText(MessageText, "Deal or no deal? " + tries + " offers left.");
			Show(NoDealButton, true);
		}
		else
		{
			SetText(MessageText, "Final offer!");
			Show(NoDealButton, false);
			// The check on deciding in TakeDeal makes this timer do nothing if Deal was already
			// pressed.
			After(FinalOfferTime, TakeDeal);
		}
	}

	public void CompleteBonus(double amount)
	{
		deciding = false;
		Show(DealButton, false);
		Show(NoDealButton, false);
		ShowWin(amount);
	}

	private void StartButton_OnClick()
	{
		// Guards against a double tap raising OnBegin twice; SetOfferInfo clears the flag for the
		// next round.
		if (started)
		{
			return;
		}
		started = true;
		Show(StartButton, false);
		if (OnBegin != null)
		{
			OnBegin();
		}
	}

	private void DealButton_OnClick()
	{
		TakeDeal();
	}

	private void NoDealButton_OnClick()
	{
		// Ignored when no offer is pending, as with a second tap, and on the final offer.
		if (!deciding || triesLeft <= 1)
		{
			return;
		}
		deciding = false;
		Show(DealButton, false);
		Show(NoDealButton, false);
		if (OnPassDeal != null)
		{
			OnPassDeal();
		}
	}

	private void TakeDeal()
	{
		if (!deciding)
		{
			return;
		}
		deciding = false;
		StopPending();
		Show(DealButton, false);
		Show(NoDealButton, false);
		if (OnTakeDeal != null)
		{
			OnTakeDeal();
		}
	}
}
