using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine
{
	/// <summary>
	/// A slot machine that pays along one line (each machine of a multi-machine). A spin takes the bet,
	/// draws its outcome from the config's payout configs (a pay-table row, or a loss of one of the loss
	/// configs' kinds), finds reel stops that show it, reveals the mystery symbols on the line and pays
	/// the winnings and the spin's experience to the player. Without payout configs the reels are drawn
	/// from their weights alone.
	/// </summary>
	public class SingleLineSlotMachine : SlotMachine
	{
		/// <summary>Reel draws tried for an outcome before another is taken.</summary>
		private const int MaxAttempts = 200;

		private List<string> lastLossLine;

		public SingleLineSlotMachine(SingleLineSlotConfig config) : base(config, null)
		{
		}

		public new SingleLineSlotConfig Config
		{
			get { return (SingleLineSlotConfig)base.Config; }
		}

		/// <summary>Another machine of the same config, with its own draws.</summary>
		public SingleLineSlotMachine Clone()
		{
			return new SingleLineSlotMachine(Config);
		}

		#region Bets

		/// <summary>Whether the user can pay a spin of totalBet (all the machines' bets together).</summary>
		public bool CanSpin(double totalBet, User user)
		{
			if (user == null)
			{
				return false;
			}

			double cost = totalBet * user.BetMultiplier;
			if (string.IsNullOrEmpty(Config.BetResource))
			{
				return user.Credits >= cost;
			}
			return user.GetResource(Config.BetResource).Count >= cost;
		}

		#endregion

		#region Spin

		public override Spin Spin(double bet, User user, SpinOptions options)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}
			if (options == null)
			{
				options = new SpinOptions();
			}

			TakeBet(bet, user);

			Draw draw = DrawSpin(options);
			SpinResult result = new SpinResult();
			result.FinalPositions = draw.Stops;
			result.Winnings = Evaluate(draw.Window, 1);
			foreach (Winning winning in result.Winnings)
			{
				winning.Award = winning.Payout.GetScaledPayout(bet, user, winning.Multiplier);
				if (winning.Payout.RewardType == Payout.ExpReward)
				{
					winning.Award.Count *= options.ExpMultiplier;
				}
			}
			result.AnticipationResults = GetAnticipation(draw.Window);
			if (draw.Substitute != null)
			{
				MysteryReveal reveal = new MysteryReveal();
				for (int reel = 0; reel < Config.ReelCount; reel++)
				{
					reveal.ActualResults.Add(draw.Window[reel][Config.Line.Rows[reel]]);
				}
				result.MysteryReveal = reveal;
			}

			Grant(result, user);
			GrantExp(result, user.GetExpRewardForSpin(bet, options.ExpMultiplier), user);

			lastLossLine = result.Winnings.Count == 0 ? LineOf(draw.Window) : null;
			RecordHits(draw.Window);

			return new Spin(bet, result);
		}

		private void TakeBet(double bet, User user)
		{
			double cost = bet * user.BetMultiplier;
			if (string.IsNullOrEmpty(Config.BetResource))
			{
				user.Credits -= cost;
			}
			else
			{
				user.UpdateResource(new Resource { Name = Config.BetResource, Count = -cost });
			}
		}

		#endregion

		#region Drawing

		/// <summary>Reel stops and what the reels show once the mystery symbols on the line are revealed.</summary>
		private class Draw
		{
			public List<int> Stops;
			public List<List<Symbol>> Window;

			/// <summary>What the mystery symbols on the line turned into; null when none landed there.</summary>
			public Symbol Substitute;
		}

		/// <summary>
		/// The spin's reels. The outcome is drawn again while it is a loss, up to RetryCount times; with
		/// luck a second outcome may be drawn and the better one kept.
		/// </summary>
		private Draw DrawSpin(SpinOptions options)
		{
			List<PayoutConfig> outcomes = Config.PayoutConfigs.Current;
			if (outcomes == null || outcomes.Sum(o => Math.Max(0, o.Weight)) <= 0)
			{
				return DrawFree(options);
			}

			PayoutConfig outcome = PickOutcome(outcomes, options);
			for (int retry = 0; retry < options.RetryCount && Value(outcome) <= 0; retry++)
			{
				outcome = PickOutcome(outcomes, options);
			}
			if (options.LuckFactor > 0 && NextDouble(options) < options.LuckFactor)
			{
				PayoutConfig second = PickOutcome(outcomes, options);
				if (Value(second) > Value(outcome))
				{
					outcome = second;
				}
			}

			Draw draw = null;
			Payout payout = outcome.FindPayout(Config.Payouts);
			if (payout != null)
			{
				draw = DrawWin(payout, options);
			}
			if (draw == null)
			{
				draw = DrawLoss(options);
			}
			return draw ?? DrawFree(options);
		}

		/// <summary>Reels drawn from their weights alone, drawn again while they win nothing, up to RetryCount times.</summary>
		private Draw DrawFree(SpinOptions options)
		{
			Draw draw = Resolve(RandomStops(options), w => true, null, options);
			for (int retry = 0; retry < options.RetryCount && Credits(draw) <= 0; retry++)
			{
				draw = Resolve(RandomStops(options), w => true, null, options);
			}
			if (options.LuckFactor > 0 && NextDouble(options) < options.LuckFactor)
			{
				Draw second = Resolve(RandomStops(options), w => true, null, options);
				if (Credits(second) > Credits(draw))
				{
					draw = second;
				}
			}
			return draw;
		}

		/// <summary>Reels that pay the payout (and nothing better of its kind); null when none were found.</summary>
		private Draw DrawWin(Payout payout, SpinOptions options)
		{
			List<Symbol> matching = new List<Symbol>(payout.GetMatchingSymbols());
			Predicate<Symbol> shows = s => payout.IsMatch(s) || (payout.AcceptsWild && s.IsWild) || IsMysteryFor(s, matching);

			for (int attempt = 0; attempt < MaxAttempts; attempt++)
			{
				List<int> forced = ForcedReels(payout, options);
				List<int> stops = new List<int>();
				for (int reel = 0; reel < Config.ReelCount; reel++)
				{
					int stop = forced.Contains(reel) ? PickStopShowing(reel, shows, options) : Config.Layout[reel].PickStop(NextDouble(options));
					if (stop < 0)
					{
						return null;
					}
					stops.Add(stop);
				}

				Draw draw = Resolve(stops, w => w.Exists(x => x.Payout == payout), matching, options);
				if (draw != null)
				{
					return draw;
				}
			}
			return null;
		}

		/// <summary>Reels that pay nothing, of a loss kind drawn from the loss configs; null when none were found.</summary>
		private Draw DrawLoss(SpinOptions options)
		{
			LossConfig kind = PickLoss(Config.LossConfigVariants.Current, options);

			for (int attempt = 0; attempt < MaxAttempts; attempt++)
			{
				LossConfig pattern = attempt < MaxAttempts / 2 ? kind : null;
				List<int> stops = new List<int>();
				for (int reel = 0; reel < Config.ReelCount; reel++)
				{
					string name = pattern != null ? pattern.SymbolForReel(reel) : null;
					int stop = name != null ? PickStopShowing(reel, s => s.Name == name, options) : -1;
					stops.Add(stop >= 0 ? stop : Config.Layout[reel].PickStop(NextDouble(options)));
				}

				Draw draw = Resolve(stops, w => w.Count == 0, null, options);
				if (draw != null && (Config.AllowDuplicateResultsForLosses || lastLossLine == null || !lastLossLine.SequenceEqual(LineOf(draw.Window))))
				{
					return draw;
				}
			}
			return null;
		}

		/// <summary>
		/// What the stops show, with the mystery symbols on the line turned into a substitute the winnings
		/// accept (the preferred ones tried first, the others in an order drawn by weight); null when no
		/// substitute, or the stops themselves, are accepted.
		/// </summary>
		private Draw Resolve(List<int> stops, Predicate<List<Winning>> accept, List<Symbol> preferred, SpinOptions options)
		{
			List<List<Symbol>> window = GetWindow(stops, null);
			MysterySymbolConfig mystery = null;
			for (int reel = 0; reel < Config.ReelCount && mystery == null; reel++)
			{
				string name = window[reel][Config.Line.Rows[reel]].Name;
				mystery = Config.MysterySymbolConfigs.Find(m => m.Symbol == name);
			}

			if (mystery == null)
			{
				return accept(Evaluate(window, 1)) ? new Draw { Stops = stops, Window = window } : null;
			}

			foreach (string name in SubstituteOrder(mystery, preferred, options))
			{
				Symbol substitute = Config.Symbols.Find(s => s.Name == name);
				if (substitute == null)
				{
					continue;
				}

				List<List<Symbol>> revealed = window.Select(r => new List<Symbol>(r)).ToList();
				for (int reel = 0; reel < Config.ReelCount; reel++)
				{
					int row = Config.Line.Rows[reel];
					if (revealed[reel][row].Name == mystery.Symbol)
					{
						revealed[reel][row] = substitute;
					}
				}
				if (accept(Evaluate(revealed, 1)))
				{
					return new Draw { Stops = stops, Window = revealed, Substitute = substitute };
				}
			}
			return null;
		}

		private List<string> SubstituteOrder(MysterySymbolConfig mystery, List<Symbol> preferred, SpinOptions options)
		{
			List<string> order = new List<string>();
			if (preferred != null)
			{
				order.AddRange(mystery.Substitutes.Where(n => preferred.Exists(s => s.Name == n)));
			}

			List<int> rest = Enumerable.Range(0, mystery.Substitutes.Count).Where(i => !order.Contains(mystery.Substitutes[i])).ToList();
			while (rest.Count > 0)
			{
				double total = rest.Sum(i => Math.Max(0, mystery.WeightOf(i)));
				double target = NextDouble(options) * total;
				int picked = rest[rest.Count - 1];
				double sum = 0;
				foreach (int i in rest)
				{
					sum += Math.Max(0, mystery.WeightOf(i));
					if (total > 0 && target < sum)
					{
						picked = i;
						break;
					}
				}
				order.Add(mystery.Substitutes[picked]);
				rest.Remove(picked);
			}
			return order;
		}

		private bool IsMysteryFor(Symbol symbol, List<Symbol> matching)
		{
			MysterySymbolConfig mystery = Config.MysterySymbolConfigs.Find(m => m.Symbol == symbol.Name);
			return mystery != null && mystery.Substitutes.Exists(n => matching.Exists(s => s.Name == n));
		}

		/// <summary>The reels whose line must show the payout's symbols: the first Count for a line in order, else Count at random.</summary>
		private List<int> ForcedReels(Payout payout, SpinOptions options)
		{
			int count = Math.Min(payout.Count, Config.ReelCount);
			if (payout is OrderedLinePayout)
			{
				return Enumerable.Range(0, count).ToList();
			}

			List<int> reels = Enumerable.Range(0, Config.ReelCount).ToList();
			List<int> forced = new List<int>();
			while (forced.Count < count)
			{
				int index = (int)(NextDouble(options) * reels.Count) % reels.Count;
				forced.Add(reels[index]);
				reels.RemoveAt(index);
			}
			return forced;
		}

		/// <summary>A stop (drawn by weight) that puts a symbol the predicate takes on the line; -1 when the strip has none.</summary>
		private int PickStopShowing(int reel, Predicate<Symbol> shows, SpinOptions options)
		{
			WeightedReelLayout layout = Config.Layout[reel];
			int row = Config.Line.Rows[reel];
			List<int> candidates = new List<int>();
			double total = 0;
			for (int stop = 0; stop < layout.Count; stop++)
			{
				if (shows(layout.SymbolAt(stop + row)))
				{
					candidates.Add(stop);
					total += Math.Max(0, layout[stop].Weight);
				}
			}
			if (candidates.Count == 0)
			{
				return -1;
			}

			double roll = NextDouble(options);
			if (total <= 0)
			{
				return candidates[(int)(roll * candidates.Count) % candidates.Count];
			}

			double target = roll * total;
			double sum = 0;
			foreach (int stop in candidates)
			{
				sum += Math.Max(0, layout[stop].Weight);
				if (target < sum)
				{
					return stop;
				}
			}
			return candidates[candidates.Count - 1];
		}

		private List<int> RandomStops(SpinOptions options)
		{
			List<int> stops = new List<int>();
			for (int reel = 0; reel < Config.ReelCount; reel++)
			{
				stops.Add(Config.Layout[reel].PickStop(NextDouble(options)));
			}
			return stops;
		}

		private PayoutConfig PickOutcome(List<PayoutConfig> outcomes, SpinOptions options)
		{
			double total = outcomes.Sum(o => Math.Max(0, o.Weight));
			double target = NextDouble(options) * total;
			double sum = 0;
			foreach (PayoutConfig outcome in outcomes)
			{
				sum += Math.Max(0, outcome.Weight);
				if (target < sum)
				{
					return outcome;
				}
			}
			return outcomes.Last(o => o.Weight > 0);
		}

		private LossConfig PickLoss(List<LossConfig> losses, SpinOptions options)
		{
			if (losses == null || losses.Count == 0)
			{
				return null;
			}

			double total = losses.Sum(l => Math.Max(0, l.Weight));
			if (total <= 0)
			{
				return null;
			}

			double target = NextDouble(options) * total;
			double sum = 0;
			foreach (LossConfig loss in losses)
			{
				sum += Math.Max(0, loss.Weight);
				if (target < sum)
				{
					return loss;
				}
			}
			return losses.Last(l => l.Weight > 0);
		}

		/// <summary>How an outcome compares with another: credits per bet it pays, 0 for a loss or other rewards.</summary>
		private double Value(PayoutConfig outcome)
		{
			Payout payout = outcome.FindPayout(Config.Payouts);
			return payout != null && payout.IsCredits ? payout.Amount : 0;
		}

		private double Credits(Draw draw)
		{
			return Evaluate(draw.Window, 1).Where(w => w.Payout.IsCredits).Sum(w => w.Payout.Amount * w.Multiplier);
		}

		#endregion

		#region Evaluation

		private List<string> LineOf(List<List<Symbol>> window)
		{
			List<string> line = new List<string>();
			for (int reel = 0; reel < window.Count; reel++)
			{
				line.Add(window[reel][Config.Line.Rows[reel]].Name);
			}
			return line;
		}

		#endregion
	}
}
