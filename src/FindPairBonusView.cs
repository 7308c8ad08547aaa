/*
 * Runs the find-a-pair bonus screen over a machine built from the slot's bonus config.
 * InitWinnings takes two queues: the faces handed out in click order, and the faces later shown on
 * the cards left untouched. Each click reveals the next face from the first queue, whichever card
 * was clicked. The click that empties that queue sets the prize and locks every card. After
 * RevealTime, the rest are filled from the second queue and ShowWin announces the prize.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// Find a pair: the player turns cards ("Card1".."CardN") until two match; the pair's prize is his and the
/// other cards are turned over.
/// </summary>
public class FindPairBonusView : BaseBonusView
{
	public List<tk2dUIItem> Cards;

	/// <summary>
	/// Faces given out in click order, the last one being the prize. InitWinnings replaces both
	/// queues with new queues built from the caller's, so the caller's queues are never dequeued
	/// here.
	/// </summary>
	private Queue<GraphicAndResource> wins = new Queue<GraphicAndResource>();
	private Queue<GraphicAndResource> nonWins = new Queue<GraphicAndResource>();
	private List<tk2dUIItem> turned = new List<tk2dUIItem>();
	private GraphicAndResource prize;

	protected override string Title
	{
		get { return "FIND A PAIR"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new FindPairBonusMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		if (Cards == null)
		{
			Cards = new List<tk2dUIItem>();
		}
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		wins.Clear();
		nonWins.Clear();
		turned.Clear();
		prize = null;
		if (Cards != null)
		{
			foreach (tk2dUIItem card in Cards)
			{
				Show(card, false);
			}
		}
	}

	public void InitWinnings(Queue<GraphicAndResource> wins, Queue<GraphicAndResource> nonWins)
	{
		this.wins = new Queue<GraphicAndResource>(wins);
		this.nonWins = new Queue<GraphicAndResource>(nonWins);
		turned.Clear();
		prize = null;

		int count = this.wins.Count + this.nonWins.Count;
		// Builds only the missing cards. With 3 existing cards and 5 faces, Card4 and Card5 are
		// made; cards beyond the face count are hidden by the loop below.
		for (int i = Cards.Count; i < count; i++)
		{
			tk2dUIItem card = null;
			// card is assigned before any click can run, so the lambda reads the created button
			// through the captured variable.
			card = MakeButton(null, "Card" + (i + 1), "?", () => Card_OnClick(card));
			Cards.Add(card);
		}
		for (int i = 0; i < Cards.Count; i++)
		{
			Show(Cards[i], i < count);
			SetLabel(Cards[i], "?");
			Enable(Cards[i], true);
		}
		SetText(MessageText, "Turn the cards over until you find a pair!");
	}

	private void Card_OnClick(tk2dUIItem card)
	{
		// Ignores clicks once the pair is found or on a card already shown, so no face is consumed
		// twice.
		if (wins.Count == 0 || turned.Contains(card))
		{
			return;
		}

		GraphicAndResource face = wins.Dequeue();
		turned.Add(card);
		SetLabel(card, CardText(face));
		Enable(card, false);

		if (wins.Count > 0)
		{
			SetText(MessageText, "Keep looking for a pair!");
			return;
		}

		prize = face;
		foreach (tk2dUIItem other in Cards)
		{
			Enable(other, false);
		}
		SetText(MessageText, "A pair of " + face.Graphic + "!");
		After(RevealTime, RevealRest);
	}

	private void RevealRest()
	{
		foreach (tk2dUIItem card in Cards)
		{
			if (card.gameObject.activeSelf && !turned.Contains(card))
			{
				// Non-prize faces are shown in brackets. When the second queue is shorter than the
				// number of unturned cards, the extra cards go blank.
				SetLabel(card, nonWins.Count > 0 ? "(" + CardText(nonWins.Dequeue()) + ")" : string.Empty);
				Enable(card, false);
			}
		}
		ShowWin(prize != null ? "A pair of " + prize.Graphic + " wins " + PrizeText(prize) + "!" : string.Empty);
	}

	private static string CardText(GraphicAndResource card)
	{
		return card.Graphic + "\n" + PrizeText(card);
	}
}
