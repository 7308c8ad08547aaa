using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using UnityEngine;

/**
 * Shows what the last spin won, once CheckBonusGameState found no bonus to play first (or the bonus
 * game, free spins or double or nothing added their credits to it): the win meter, the winning
 * paylines and scatters and, past the machine's thresholds, the big win. The spin paid its credits
 * itself; this only shows them and records them in the analytics heartbeat.
 *
 * During free spins the win is added to the round's total and the next free spin follows, or the round
 * ends, with its summary, once the free spins are used up. Otherwise the machine goes idle (offering double or nothing on
 * a win) and, while autospinning, spins again when the win has been shown.
 */
public class AwardWinningsGameState : SlotsGameState
{
	public const float NextSpinDelay = 0.5f;

	public AwardWinningsGameState()
	{
	}

	public override void EnterState()
	{
		base.EnterState();

		AutoSpinSlotsStateMachine autoSpin = StateMachine as AutoSpinSlotsStateMachine;
		double win = LastSpin != null ? LastSpin.GetCreditsAwarded() : 0;
		double bet = LastSpin != null ? LastSpin.BetAmount : User.BetAmount;

		if (win > 0)
		{
			StatsManager.Instance.AppendHeartbeatStatsData("Inflow", SlotMachine.Config.Name, win);
		}

		if (autoSpin != null)
		{
			autoSpin.TotalWinnings += win;
		}

		SlotAnimation display = ShowWinnings(win, bet, autoSpin != null);
		float displayTime = display != null ? display.Duration : 0;

		if (autoSpin != null)
		{
			View.AddTimerEntry(Math.Max(displayTime, NextSpinDelay) * GameLogic.SpinSpeedModifier, NextFreeSpin);
			return;
		}

		if (display != null)
		{
			GameLogic.LockSpinButton(display.UILockTime);
		}

		bool autospinning = Autospinning;
		if (win > 0 && !autospinning)
		{
			GameLogic.ToggleDoubleOrNothing(true);
		}

		IdleGameState idle = new IdleGameState();
		StateMachine.TransitionTo(idle);

		if (autospinning)
		{
			View.AddTimerEntry(Math.Max(displayTime, NextSpinDelay) * GameLogic.SpinSpeedModifier, () =>
			{
				if (idle.Active && GameLogic.Autospinning)
				{
					idle.AttemptSpin();
				}
			});
		}
	}

	/// <summary>Plays the next free spin, or shows the round's summary and ends the round when none is left.</summary>
	private void NextFreeSpin()
	{
		if (!Active)
		{
			return;
		}

		if (User.GetResource("FreeSpin").Count > 0)
		{
			AttemptSpin();
		}
		else
		{
			ShowFreeSpinSummaryDialogAnimation summary = new ShowFreeSpinSummaryDialogAnimation { TotalWinnings = ((AutoSpinSlotsStateMachine)StateMachine).TotalWinnings };
			View.DisplayAnimation(summary);
			View.AddTimerEntry(summary.Duration, View.RaiseCannotAffordSpin);
		}
	}

	/// <summary>Shows the win on the machine; the animation shown, or null for a spin that won nothing.</summary>
	private SlotAnimation ShowWinnings(double win, double bet, bool freeSpin)
	{
		List<Winning> winnings = LastSpin != null ? LastSpin.Result.Winnings : new List<Winning>();
		List<WinningLine> lines = winnings.OfType<WinningLine>().ToList();
		List<WinningScatter> scatters = winnings.OfType<WinningScatter>().ToList();

		if (win <= 0 && lines.Count == 0 && scatters.Count == 0)
		{
			return null;
		}

		BigWinType bigWin = GetBigWinType(SlotMachine.Config, win, bet);
		if (bigWin == BigWinType.Not && lines.Exists(l => l.Payout != null && l.Payout.Count >= 5))
		{
			bigWin = BigWinType.FiveOfAKind;
		}

		bool quick = GameLogic.Autospinning && User.QuickAutoSpin;
		AllWinningLinesAnimations animation = new AllWinningLinesAnimations(lines, scatters, win, freeSpin, bigWin, GetWinSound(SlotMachine.Config, win, bet), quick);
		View.DisplayAnimation(animation);
		return animation;
	}

	/// <summary>How big a win of win credits at the bet is, by the machine's thresholds (times the bet).</summary>
	public static BigWinType GetBigWinType(SlotConfig config, double win, double bet)
	{
		if (config == null || win <= 0 || bet <= 0)
		{
			return BigWinType.Not;
		}

		double ratio = win / bet;
		if (ratio >= config.UltraWinThreshold)
		{
			return BigWinType.EpicWin;
		}
		if (ratio >= config.MegaWinThreshold)
		{
			return BigWinType.MegaWin;
		}
		if (ratio >= config.BigWinThreshold)
		{
			return BigWinType.BigWin;
		}
		return BigWinType.Not;
	}

	/// <summary>The machine's sound for a win of win credits at the bet; null for none.</summary>
	public static string GetWinSound(SlotConfig config, double win, double bet)
	{
		if (config == null || config.WinSounds == null || win <= 0 || bet <= 0)
		{
			return null;
		}

		double ratio = win / bet;
		WinSound sound = config.WinSounds.Find(s => ratio >= s.MinWin && ratio < s.MaxWin);
		return sound != null ? sound.SoundName : null;
	}
}
