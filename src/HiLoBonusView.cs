/*
 * Runs the screen side of a Hi-Lo bonus round. Awake builds the buttons and texts, DisplayValue
 * shows each card with a message, and UpdateRewards marks the ladder rung the player has reached.
 * Player input leaves only through events: each button click raises OnHiLoChoice, and each card
 * display raises OnDisplayCompleted after RevealTime so the listener can go on. Init stores the
 * reward list and creates any missing rung texts, so it has to run before the ladder shows
 * anything; GameOver reports the stepsWon count that UpdateRewards keeps.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// Hi-Lo: a card is shown ("CardText"); the player guesses whether the next is higher (HighButton) or
/// lower (LowButton), climbing the ladder of rewards ("Rung0".."RungN") until a guess is wrong.
/// </summary>
public class HiLoBonusView : BaseBonusView
{
	public tk2dUIItem HighButton;
	public tk2dUIItem LowButton;
	public tk2dTextMesh CardText;
	public tk2dTextMesh LadderText;
	public List<tk2dTextMesh> Rungs;

	public event Action OnDisplayCompleted;
	public event Action<HiLoChoice> OnHiLoChoice;

	/// <summary>
	/// Reward for each number of right guesses, where index 0 means none right. It starts empty, so
	/// UpdateRewards hides every rung until Init supplies the list.
	/// </summary>
	private List<double> rewards = new List<double>();
	private int stepsWon;

	protected override string Title
	{
		get { return "HI-LO"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new HiLoBonusMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		HighButton = MakeButton(HighButton, "HighButton", "Higher", HighButton_OnClick);
		LowButton = MakeButton(LowButton, "LowButton", "Lower", LowButton_OnClick);
		CardText = MakeText(CardText, "CardText");
		LadderText = MakeText(LadderText, "LadderText");
		if (Rungs == null)
		{
			Rungs = new List<tk2dTextMesh>();
		}
		// Leaves the view blank, with both buttons disabled and every rung hidden, until Init and
		// DisplayValue fill it.
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		stepsWon = 0;
		SetText(CardText, string.Empty);
		SetButtonState(false, false, false, false);
		if (Rungs != null)
		{
			foreach (tk2dTextMesh rung in Rungs)
			{
				Show(rung, false);
			}
		}
	}

	/// <summary>Shows the ladder: the reward for each number of right guesses.</summary>
	public void Init(List<double> rewards)
	{
		// A null list is treated as empty, so the ladder then shows no rungs at all.
		this.rewards = rewards ?? new List<double>();
		SetText(LadderText, "Guess right to climb the ladder!");
		// Adds a rung text only for each reward beyond the existing rungs. Rungs are never
		// removed; UpdateRewards hides any surplus.
		for (int i = 0; i < this.rewards.Count; i++)
		{
			if (i >= Rungs.Count)
			{
				Rungs.Add(MakeText(null, LadderText.transform, "Rung" + i));
			}
		}
		UpdateRewards(0);
	}

	/// <summary>Shows the card; OnDisplayCompleted follows once the player has seen it.</summary>
	public void DisplayValue(int value, bool first, bool success)
	{
		SetText(CardText, CardName(value));
		if (first)
		{
			SetText(MessageText, "Will the next card be higher or lower than " + CardName(value) + "?");
		}
		else
		{
			SetText(MessageText, success ? "Right! It's " + CardName(value) + "." : "Wrong! It's " + CardName(value) + ".");
		}
		// The listener hears OnDisplayCompleted only after RevealTime, so the card stays readable
		// before the next step.
		After(RevealTime, RaiseDisplayCompleted);
	}

	public void SetButtonState(bool highEnabled, bool lowEnabled, bool highSelected, bool lowSelected)
	{
		Enable(HighButton, highEnabled);
		Enable(LowButton, lowEnabled);
		SetLabel(HighButton, highSelected ? "> Higher <" : "Higher");
		SetLabel(LowButton, lowSelected ? "> Lower <" : "Lower");
	}

	/// <summary>Marks the rung the player has climbed to.</summary>
	public void UpdateRewards(int stepsWon)
	{
		this.stepsWon = stepsWon;
		for (int i = 0; i < Rungs.Count; i++)
		{
			// A rung is shown only if it has a reward. With 3 rewards and 5 rungs, rungs 3 and 4
			// are hidden.
			bool used = i < rewards.Count;
			Show(Rungs[i], used);
			if (used)
			{
				string line = i + " right: " + Util.CreditFormat(rewards[i]);
				// The rung equal to stepsWon is wrapped in markers. For example, with stepsWon 2
				// it reads "> 2 right: <reward> <".
				SetText(Rungs[i], i == stepsWon ? "> " + line + " <" : line);
			}
		}
	}

	public void GameOver(double reward)
	{
		SetButtonState(false, false, false, false);
		// Any reward above zero names the climbed rung count; a reward of zero or less shows only
		// "Game over!".
		ShowWin(reward > 0 ? "You climbed " + stepsWon + " rungs and won " + Util.CreditFormat(reward) + "!" : "Game over!");
	}

	/// <summary>
	/// Values 11 to 14 map to J, Q, K and A, so the ace ranks highest. Any other value, such as 7,
	/// prints as its number.
	/// </summary>
	public static string CardName(int value)
	{
		switch (value)
		{
			case 11:
				return "J";
			case 12:
				return "Q";
			case 13:
				return "K";
			case 14:
				return "A";
			default:
				return value.ToString();
		}
	}

	private void RaiseDisplayCompleted()
	{
		if (OnDisplayCompleted != null)
		{
			OnDisplayCompleted();
		}
	}

	private void HighButton_OnClick()
	{
		Choose(HiLoChoice.High);
	}

	private void LowButton_OnClick()
	{
		Choose(HiLoChoice.Low);
	}

	private void Choose(HiLoChoice choice)
	{
		if (OnHiLoChoice != null)
		{
			OnHiLoChoice(choice);
		}
	}
}
