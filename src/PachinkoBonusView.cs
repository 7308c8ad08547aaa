/*
 * Runs a pachinko bonus round. Init takes the bet and ball count, labels one pocket per machine
 * prize and shows the drop button. Each click asks the PachinkoBonusMachine for that ball's reward
 * right away. After DropTime, Land books the reward, updates the counts and raises OnReward. It
 * then re-enables the button, or, with no balls left, shows the total win. Credits are summed as a
 * number, while other prizes are kept as text for the closing message.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

/// <summary>
/// Pachinko: the player drops his balls one at a time (DropButton); each falls into one of the pockets
/// ("Pocket1".."PocketN", which show their prizes) and pays it.
/// </summary>
public class PachinkoBonusView : BaseBonusView
{
	public tk2dUIItem DropButton;
	public tk2dTextMesh BallsText;
	public tk2dTextMesh TotalText;
	public List<tk2dTextMesh> Pockets;
	public float DropTime = 1.0f;

	public event Action<PachinkoReward> OnReward;

	private double bet;
	private int ballsLeft;
	/// <summary>
	/// True between a drop and its landing; while it is set, DropButton_OnClick ignores clicks, so
	/// only one ball falls at a time.
	/// </summary>
	private bool dropping;
	private double credits;
	private List<string> prizes = new List<string>();

	protected override string Title
	{
		get { return "PACHINKO"; }
	}

	protected override BonusMachine CreateMachine(SlotConfig slot)
	{
		return new PachinkoBonusMachine(BonusOf(slot));
	}

	protected override void Awake()
	{
		base.Awake();
		DropButton = MakeButton(DropButton, "DropButton", "Drop Ball", DropButton_OnClick);
		BallsText = MakeText(BallsText, "BallsText");
		TotalText = MakeText(TotalText, "TotalText");
		if (Pockets == null)
		{
			Pockets = new List<tk2dTextMesh>();
		}
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		ballsLeft = 0;
		dropping = false;
		credits = 0;
		prizes.Clear();
		SetText(BallsText, string.Empty);
		SetText(TotalText, string.Empty);
		Show(DropButton, false);
	}

	public void Init(double bet, int ballCount)
	{
		this.bet = bet;
		ballsLeft = ballCount;
		dropping = false;
		credits = 0;
		prizes.Clear();

		List<BonusPrize> pockets = Machine != null ? Machine.Prizes : new List<BonusPrize>();
		// Creates text meshes named Pocket(n) for prizes beyond those set in the scene; e.g. 2 set
		// and 5 prizes creates Pocket3 to Pocket5, and the loop below hides meshes past the prize
		// count.
		for (int i = Pockets.Count; i < pockets.Count; i++)
		{
			Pockets.Add(MakeText(null, "Pocket" + (i + 1)));
		}
		for (int i = 0; i < Pockets.Count; i++)
		{
			Show(Pockets[i], i < pockets.Count);
			if (i < pockets.Count)
			{
				// Each pocket shows what its prize pays at this bet, worked out by
				// BonusMachine.Pay.
				SetText(Pockets[i], PrizeText(BonusMachine.Pay(pockets[i], bet)));
			}
		}

		SetText(MessageText, "Drop your balls into the pockets!");
		UpdateCounts();
		Show(DropButton, true);
		Enable(DropButton, true);
	}

	private void DropButton_OnClick()
	{
		PachinkoBonusMachine machine = Machine as PachinkoBonusMachine;
		if (dropping || ballsLeft <= 0 || machine == null)
		{
			return;
		}

		dropping = true;
		// The ball is counted off before it lands, so on the last click ballsLeft is already 0
		// when Land runs and ends the round.
		ballsLeft--;
		Enable(DropButton, false);
		SetText(MessageText, "The ball is falling...");
		PachinkoReward reward = machine.DropBall(bet);
		// The reward is already decided; the delay only lets the fall play before Land shows it.
		After(DropTime, () => Land(reward));
	}

	private void Land(PachinkoReward reward)
	{
		dropping = false;
		if (reward.Reward.Name == Resource.CreditsType)
		{
			credits += reward.Reward.Count;
		}
		else
		{
			prizes.Add(PrizeText(reward.Reward));
		}
		// The reward's pocket index is zero-based, so the first pocket shows as Pocket 1.
		SetText(MessageText, "Pocket " + (reward.Pocket + 1) + ": " + PrizeText(reward.Reward) + "!");
		UpdateCounts();

		if (OnReward != null)
		{
			OnReward(reward);
		}

		if (ballsLeft > 0)
		{
			Enable(DropButton, true);
		}
		else
		{
			Show(DropButton, false);
			List<string> parts = new List<string>();
			if (credits > 0)
			{
				parts.Add(Util.CreditFormat(credits) + " credits");
			}
			parts.AddRange(prizes);
			// E.g. credits plus two other prizes read "You won X credits + A + B!"; with neither,
			// the consolation text shows.
			ShowWin(parts.Count > 0 ? "You won " + string.Join(" + ", parts.ToArray()) + "!" : "Better luck next time!");
		}
	}

	private void UpdateCounts()
	{
		SetText(BallsText, "Balls: " + ballsLeft);
		SetText(TotalText, "Won: " + Util.CreditFormat(credits));
	}
}
