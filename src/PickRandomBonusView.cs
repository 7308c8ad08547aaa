/*
 * Runs a pick-a-box bonus whose results are fixed before any click. InitWinnings copies two
 * queues: the prizes to hand out, one per pick, and the leftover results for boxes left shut. Each
 * click takes the next prize whichever box was chosen, labels that box and counts down the picks.
 * After the last pick every box is disabled, and after RevealTime, RevealRest labels the shut
 * boxes in brackets and shows the summed win.
 */
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/// <summary>
/// Pick a box: the player opens boxes ("Box1".."BoxN") until his picks are used up; then the boxes he left
/// shut show what they held.
/// </summary>
public class PickRandomBonusView : BaseBonusView, IPickRandomBonusView
{
	public List<tk2dUIItem> Boxes;

	private Queue<Resource> wins = new Queue<Resource>();
	private Queue<Resource> others = new Queue<Resource>();
	private List<Resource> won = new List<Resource>();
	private List<tk2dUIItem> opened = new List<tk2dUIItem>();
	private int picksLeft;

	protected override string Title
	{
		get { return "PICK A BOX"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new PickRandomBonusMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		if (Boxes == null)
		{
			Boxes = new List<tk2dUIItem>();
		}
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		picksLeft = 0;
		wins.Clear();
		others.Clear();
		won.Clear();
		opened.Clear();
		if (Boxes != null)
		{
			foreach (tk2dUIItem box in Boxes)
			{
				Show(box, false);
			}
		}
	}

	public void InitWinnings(Queue<Resource> wins, Queue<Resource> resultOrder)
	{
		// Both queues are copied, so dequeuing here leaves the caller's queues as they were.
		this.wins = new Queue<Resource>(wins);
		others = new Queue<Resource>(resultOrder);
		won.Clear();
		opened.Clear();
		// One pick per prize; e.g. 3 wins and 9 other results give 12 boxes and "Pick 3 boxes!".
		picksLeft = this.wins.Count;

		int count = this.wins.Count + others.Count;
		for (int i = Boxes.Count; i < count; i++)
		{
			tk2dUIItem box = null;
			// The lambda captures the variable box, which holds the new button by the time it is
			// clicked; each iteration has its own variable, so each box reports itself.
			box = MakeButton(null, "Box" + (i + 1), "?", () => Box_OnClick(box));
			Boxes.Add(box);
		}
		for (int i = 0; i < Boxes.Count; i++)
		{
			Show(Boxes[i], i < count);
			SetLabel(Boxes[i], "?");
			Enable(Boxes[i], true);
		}
		SetText(MessageText, "Pick " + picksLeft + " boxes!");
	}

	private void Box_OnClick(tk2dUIItem box)
	{
		if (picksLeft <= 0 || opened.Contains(box) || wins.Count == 0)
		{
			return;
		}

		Resource prize = wins.Dequeue();
		won.Add(prize);
		opened.Add(box);
		SetLabel(box, PrizeText(prize));
		Enable(box, false);
		picksLeft--;

		if (picksLeft > 0)
		{
			SetText(MessageText, PrizeText(prize) + "! Pick " + picksLeft + " more.");
		}
		else
		{
			foreach (tk2dUIItem other in Boxes)
			{
				Enable(other, false);
			}
			SetText(MessageText, PrizeText(prize) + "!");
			After(RevealTime, RevealRest);
		}
	}

	private void RevealRest()
	{
		foreach (tk2dUIItem box in Boxes)
		{
			if (box.gameObject.activeSelf && !opened.Contains(box))
			{
				// Shut boxes take the other results in queue order, in brackets; once that queue
				// is empty a box is left blank.
				SetLabel(box, others.Count > 0 ? "(" + PrizeText(others.Dequeue()) + ")" : string.Empty);
				Enable(box, false);
			}
		}

		List<string> parts = new List<string>();
		double credits = won.SumResource(Resource.CreditsType);
		if (credits > 0)
		{
			parts.Add(Util.CreditFormat(credits) + " credits");
		}
		// Prizes other than credits are listed one by one, skipping any with a zero count.
		foreach (Resource prize in won.Where(r => r.Name != Resource.CreditsType && r.Count != 0))
		{
			parts.Add(PrizeText(prize));
		}
		ShowWin(parts.Count > 0 ? "You won " + string.Join(" + ", parts.ToArray()) + "!" : "Better luck next time!");
	}
}
