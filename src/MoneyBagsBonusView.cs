/*
 * Drives the screen side of a pick-a-bag bonus whose outcome comes from outside. SetOfferInfo
 * shows the intro, the player starts with StartButton or by clicking a bag, and OnBegin asks for
 * the first offer. SetCurrentOffer supplies each bag's amount, prize and tries left; opening a bag
 * reveals it, then either offers Take and Open Another or, on the last try, takes it after
 * RevealTime. OnTakeDeal and OnPassDeal report the choice, and CompleteBonus shows the final win.
 * The phase field gates every click, so each step happens once and in order.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// Money bags: the player opens bags ("Bag1".."BagN") one at a time; after each he keeps its prize
/// (TakeButton) or opens another (PassButton). The last bag he may open is kept for him.
/// </summary>
public class MoneyBagsBonusView : BaseBonusView
{
	public tk2dUIItem StartButton;
	public tk2dUIItem TakeButton;
	public tk2dUIItem PassButton;
	public tk2dTextMesh OfferText;
	public List<tk2dUIItem> Bags;
	/// <summary>
	/// Awake pads Bags with nulls up to this count, then passes each slot to MakeButton under the
	/// name Bag1, Bag2 and so on.
	/// </summary>
	public int BagCount = 9;

	public event Action OnBegin;
	public event Action OnTakeDeal;
	public event Action OnPassDeal;

	private enum Phase
	{
		Idle,
		Intro,
		Picking,
		Deciding,
		Done
	}

	private Phase phase;
	/// <summary>
	/// True between receiving an offer and opening a bag; bag clicks are ignored while it is false,
	/// so no bag opens before its amount is known.
	/// </summary>
	private bool offerReady;
	private double offerAmount;
	private int offerPrize;
	private int triesLeft;
	/// <summary>
	/// A bag clicked during the intro, opened as soon as the first offer arrives.
	/// </summary>
	private tk2dUIItem waitingBag;

	/// <summary>The stake the bags' prizes multiply.</summary>
	public int Bet { get; set; }

	protected override string Title
	{
		get { return "MONEY BAGS"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new MoneyBagsBonusMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		StartButton = MakeButton(StartButton, "StartButton", "Start", StartButton_OnClick);
		TakeButton = MakeButton(TakeButton, "TakeButton", "Take", TakeButton_OnClick);
		PassButton = MakeButton(PassButton, "PassButton", "Open Another", PassButton_OnClick);
		OfferText = MakeText(OfferText, "OfferText");

		if (Bags == null)
		{
			Bags = new List<tk2dUIItem>();
		}
		for (int i = Bags.Count; i < BagCount; i++)
		{
			Bags.Add(null);
		}
		for (int i = 0; i < Bags.Count; i++)
		{
			// bag is declared for each iteration and assigned from MakeButton's result before any
			// click, so each handler opens its own button.
			tk2dUIItem bag = null;
			bag = MakeButton(Bags[i], "Bag" + (i + 1), "?", () => Bag_OnClick(bag));
			Bags[i] = bag;
		}
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		phase = Phase.Idle;
		offerReady = false;
		waitingBag = null;
		SetText(OfferText, string.Empty);
		Show(StartButton, false);
		Show(TakeButton, false);
		Show(PassButton, false);
		if (Bags != null)
		{
			foreach (tk2dUIItem bag in Bags)
			{
				SetLabel(bag, "?");
				Enable(bag, true);
			}
		}
	}

	public void SetOfferInfo(int picks)
	{
		phase = Phase.Intro;
		SetText(MessageText, "Open up to " + picks + " bags and keep the prize of the one you stop at!");
		SetText(OfferText, string.Empty);
		Show(StartButton, true);
	}

	public void SetCurrentOffer(double amount, int prize, int triesLeft)
	{
		offerAmount = amount;
		offerPrize = prize;
		this.triesLeft = triesLeft;
		offerReady = true;
		phase = Phase.Picking;
		// A triesLeft of 1 means this is the last bag.
		SetText(MessageText, triesLeft > 1 ? "Pick a bag! " + triesLeft + " bags left to open." : "Pick your last bag!");

		if (waitingBag != null)
		{
			tk2dUIItem bag = waitingBag;
			waitingBag = null;
			Open(bag);
		}
	}

	public void CompleteBonus(double amount)
	{
		phase = Phase.Done;
		Show(TakeButton, false);
		Show(PassButton, false);
		foreach (tk2dUIItem bag in Bags)
		{
			Enable(bag, false);
		}
		ShowWin(amount);
	}

	private void Begin()
	{
		Show(StartButton, false);
		phase = Phase.Picking;
		offerReady = false;
		if (OnBegin != null)
		{
			OnBegin();
		}
	}

	private void StartButton_OnClick()
	{
		if (phase == Phase.Intro)
		{
			Begin();
		}
	}

	private void Bag_OnClick(tk2dUIItem bag)
	{
		// A bag clicked on the intro screen also starts the bonus; it is remembered and opened
		// when SetCurrentOffer supplies its amount.
		if (phase == Phase.Intro)
		{
			waitingBag = bag;
			Begin();
		}
		else if (phase == Phase.Picking && offerReady)
		{
			Open(bag);
		}
	}

	private void Open(tk2dUIItem bag)
	{
		offerReady = false;
		phase = Phase.Deciding;
		SetLabel(bag, "x" + offerPrize + "\n" + Util.CreditFormat(offerAmount));
		Enable(bag, false);
		SetText(OfferText, "This bag holds " + Util.CreditFormat(offerAmount) + "!");

		// With more tries left, the player chooses; on the last try, the bag is kept for him after
		// the reveal time.
		if (triesLeft > 1)
		{
			SetText(MessageText, "Keep it, or open another bag?");
			SetLabel(TakeButton, "Take " + Util.CreditFormat(offerAmount));
			Show(TakeButton, true);
			Show(PassButton, true);
		}
		else
		{
			SetText(MessageText, "That was your last bag!");
			After(RevealTime, Take);
		}
	}

	private void TakeButton_OnClick()
	{
		Take();
	}

	private void PassButton_OnClick()
	{
		// Acts only while a revealed bag awaits a decision and another bag may still be opened.
		if (phase != Phase.Deciding || triesLeft <= 1)
		{
			return;
		}
		phase = Phase.Picking;
		Show(TakeButton, false);
		Show(PassButton, false);
		SetText(OfferText, string.Empty);
		if (OnPassDeal != null)
		{
			OnPassDeal();
		}
	}

	private void Take()
	{
		// Lets only one take through, so the button and the delayed take on the last bag cannot
		// both report it.
		if (phase != Phase.Deciding)
		{
			return;
		}
		phase = Phase.Done;
		Show(TakeButton, false);
		Show(PassButton, false);
		if (OnTakeDeal != null)
		{
			OnTakeDeal();
		}
	}
}
