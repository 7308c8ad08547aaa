/*
 * Screen for double or nothing, paired with a DoubleOrNothingMachine, that needs no slot config.
 * Each button press becomes one DoubleOrNothingAction on OnAction. The caller replies with
 * DisplayValue to show the drawn card, after which OnDisplayCompleted follows RevealTime and lets
 * the player choose again; or it replies with GameOver to end. UpdatePrompts sets the winnings at
 * stake, and the choosing flag keeps the buttons off between a choice and the reply.
 */
using System;
using Engine;
using UnityEngine;

/// <summary>
/// Double or nothing: the player bets his spin's winnings on the colour (RedButton, BlackButton: twice
/// them) or the suit (ClubButton, SpadeButton, HeartButton, DiamondButton: four times them) of the next
/// card ("CardText"), or takes them (TakeButton).
/// </summary>
public class DoubleOrNothingView : BaseBonusView
{
	public tk2dUIItem RedButton;
	public tk2dUIItem BlackButton;
	public tk2dUIItem ClubButton;
	public tk2dUIItem SpadeButton;
	public tk2dUIItem HeartButton;
	public tk2dUIItem DiamondButton;
	public tk2dUIItem TakeButton;
	public tk2dTextMesh CardText;
	public tk2dTextMesh WinningsText;
	public tk2dTextMesh DoubleText;
	public tk2dTextMesh QuadText;

	public event Action<DoubleOrNothingAction> OnAction;
	public event Action OnDisplayCompleted;

	/// <summary>
	/// Winnings at stake, as last given to UpdatePrompts; Reset and GameOver show this value.
	/// </summary>
	private double currentWinnings;
	/// <summary>
	/// Besides disabling the buttons, this flag is checked in the handlers, so a press that still
	/// arrives is ignored.
	/// </summary>
	private bool choosing;

	protected override string Title
	{
		get { return "DOUBLE OR NOTHING"; }
	}

	protected override bool NeedsSlotConfig
	{
		get { return false; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new DoubleOrNothingMachine();
	}

	protected override void Awake()
	{
		// Falls back to "DoubleOrNothing" when no screen type was set; this is done before
		// base.Awake runs.
		if (string.IsNullOrEmpty(ScreenType))
		{
			ScreenType = "DoubleOrNothing";
		}
		base.Awake();
		RedButton = MakeButton(RedButton, "RedButton", "Red", () => Bet(DoubleOrNothingColor.Red, DoubleOrNothingCard.None));
		BlackButton = MakeButton(BlackButton, "BlackButton", "Black", () => Bet(DoubleOrNothingColor.Black, DoubleOrNothingCard.None));
		ClubButton = MakeButton(ClubButton, "ClubButton", "Clubs", () => Bet(DoubleOrNothingColor.None, DoubleOrNothingCard.Club));
		SpadeButton = MakeButton(SpadeButton, "SpadeButton", "Spades", () => Bet(DoubleOrNothingColor.None, DoubleOrNothingCard.Spade));
		HeartButton = MakeButton(HeartButton, "HeartButton", "Hearts", () => Bet(DoubleOrNothingColor.None, DoubleOrNothingCard.Heart));
		DiamondButton = MakeButton(DiamondButton, "DiamondButton", "Diamonds", () => Bet(DoubleOrNothingColor.None, DoubleOrNothingCard.Diamond));
		TakeButton = MakeButton(TakeButton, "TakeButton", "Take", TakeButton_OnClick);
		CardText = MakeText(CardText, "CardText");
		WinningsText = MakeText(WinningsText, "WinningsText");
		DoubleText = MakeText(DoubleText, "DoubleText");
		QuadText = MakeText(QuadText, "QuadText");
		Reset();
	}

	/// <summary>Readies a new game for the winnings last shown.</summary>
	public override void Reset()
	{
		base.Reset();
		SetText(CardText, "?");
		SetText(MessageText, "Pick a colour to double your winnings, or a suit to quadruple them!");
		// Uses the stored winnings, which are 0 when Reset runs from Awake before any
		// UpdatePrompts.
		UpdatePrompts(currentWinnings);
		SetChoosing(true);
	}

	/// <summary>Shows the winnings at stake and what each bet would make of them.</summary>
	public void UpdatePrompts(double currentWinnings)
	{
		this.currentWinnings = currentWinnings;
		SetText(WinningsText, "Winnings: " + Util.CreditFormat(currentWinnings));
		// E.g. winnings of 50 show a colour paying 100 and a suit paying 200.
		SetText(DoubleText, "Colour pays " + Util.CreditFormat(currentWinnings * 2));
		SetText(QuadText, "Suit pays " + Util.CreditFormat(currentWinnings * 4));
		SetLabel(TakeButton, "Take " + Util.CreditFormat(currentWinnings));
	}

	/// <summary>Turns the card over; OnDisplayCompleted follows once the player has seen it.</summary>
	public void DisplayValue(DoubleOrNothingCard card, bool lost)
	{
		SetChoosing(false);
		SetText(CardText, CardName(card));
		// Whether the bet won is decided by the caller; this only shows the result.
		SetText(MessageText, lost ? "It's " + CardName(card) + ". You lose!" : "It's " + CardName(card) + ". You win!");
		// The buttons stay off until RaiseDisplayCompleted turns them back on.
		After(RevealTime, RaiseDisplayCompleted);
	}

	public void GameOver(bool lost)
	{
		SetChoosing(false);
		// On a loss, the message ignores currentWinnings; on a take, it shows the stored amount.
		ShowWin(lost ? "You lost your winnings!" : "You take " + Util.CreditFormat(currentWinnings) + "!");
	}

	public static string CardName(DoubleOrNothingCard card)
	{
		switch (card)
		{
			case DoubleOrNothingCard.Club:
				return "Clubs";
			case DoubleOrNothingCard.Spade:
				return "Spades";
			case DoubleOrNothingCard.Heart:
				return "Hearts";
			case DoubleOrNothingCard.Diamond:
				return "Diamonds";
			// None, or any other value, shows "?", the same as the hidden card.
			default:
				return "?";
		}
	}

	private void RaiseDisplayCompleted()
	{
		SetChoosing(true);
		SetText(MessageText, "Bet again, or take your winnings!");
		if (OnDisplayCompleted != null)
		{
			OnDisplayCompleted();
		}
	}

	private void SetChoosing(bool choosing)
	{
		this.choosing = choosing;
		Enable(RedButton, choosing);
		Enable(BlackButton, choosing);
		Enable(ClubButton, choosing);
		Enable(SpadeButton, choosing);
		Enable(HeartButton, choosing);
		Enable(DiamondButton, choosing);
		Enable(TakeButton, choosing);
	}

	private void Bet(DoubleOrNothingColor color, DoubleOrNothingCard suit)
	{
		// With no listener, a press is dropped before the buttons are disabled, so the screen does
		// not lock up.
		if (!choosing || OnAction == null)
		{
			return;
		}
		SetChoosing(false);
		SetText(MessageText, "Turning the card...");
		// Exactly one of colour and suit is set; the other stays None.
		Raise(new DoubleOrNothingAction { DoubleSelection = color, QuadSelection = suit });
	}

	private void TakeButton_OnClick()
	{
		if (!choosing || OnAction == null)
		{
			return;
		}
		SetChoosing(false);
		Raise(new DoubleOrNothingAction { TakeWinnings = true });
	}

	private void Raise(DoubleOrNothingAction action)
	{
		if (OnAction != null)
		{
			OnAction(action);
		}
	}
}
