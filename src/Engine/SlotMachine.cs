using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Engine
{
	/// <summary>
	/// A multi-line slot machine. A spin takes the bet, draws each reel's stop from its strip's weights,
	/// evaluates every payline from the first reel (wilds stand in), the scatters anywhere in view and the
	/// symbols that pay on their own, and pays the winnings and the spin's experience to the player.
	/// </summary>
	public class SlotMachine : ISlotMachine
	{
		/// <summary>How a managed machine leans when drawing from its prepared results.</summary>
		public enum ManagedMode
		{
			Normal = 0,
			Up = 1,
			Down = 2
		}

		public const string FreeSpinResource = "FreeSpin";
		public const string MachineXPSuffix = "_MachineXP";

		private readonly System.Random random = new System.Random();
		private readonly MachineResultCollection results;

		public SlotMachine(SlotConfig config, MachineResultCollection results)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			Config = config;
			this.results = results;
		}

		public SlotConfig Config { get; private set; }

		#region Bets

		public List<Bet> GetBetsForLevel(int level)
		{
			if (!Config.HasOwnBets)
			{
				return GameConfig.Instance.GetBetsForLevel(level);
			}

			List<Bet> bets = Config.Bets.FindAll(b => b.Level <= level);
			if (bets.Count == 0)
			{
				bets.Add(Config.Bets[0]);
			}
			return bets;
		}

		#endregion

		#region Spin

		public virtual Spin Spin(double bet, User user, SpinOptions options)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}
			if (options == null)
			{
				options = new SpinOptions();
			}

			List<Buff> buffs = user.BuffManager != null
				? user.BuffManager.GetValidActiveBuffs(Config.Name, Config.BetResource)
				: new List<Buff>();
			bool paid = TakeBet(bet, user, buffs);
			double multiplier = paid ? 1 : FreeSpinMultiplier(buffs);

			List<int> stops = Draw(options, buffs, multiplier);
			List<List<Symbol>> window = GetWindow(stops, buffs);

			SpinResult result = new SpinResult();
			result.FinalPositions = stops;
			result.Winnings = Evaluate(window, multiplier);
			foreach (Winning winning in result.Winnings)
			{
				winning.Award = winning.Payout.GetScaledPayout(bet, user, winning.Multiplier);
				if (winning.Payout.RewardType == Payout.ExpReward)
				{
					winning.Award.Count *= options.ExpMultiplier;
				}
			}
			result.AnticipationResults = GetAnticipation(window);
			result.HypeHint = GetHypeHint(result, bet, user);

			Grant(result, user);
			if (paid)
			{
				GrantExp(result, user.GetExpRewardForSpin(bet, options.ExpMultiplier), user);
			}
			EndTurns(buffs);
			RecordHits(window);

			return new Spin(bet, result);
		}

		public Winning[] GetWinningsForStop(List<int> stops)
		{
			return Evaluate(GetWindow(stops, null), 1).ToArray();
		}

		/// <summary>
		/// Takes the spin's cost: a free spin when the player has one or a melting wild gives them,
		/// else bet times the player's bet multiplier from the bet resource (credits by default).
		/// Whether the bet was paid.
		/// </summary>
		protected virtual bool TakeBet(double bet, User user, List<Buff> buffs)
		{
			Resource freeSpins = user.GetResource(FreeSpinResource);
			if (freeSpins.Count > 0)
			{
				freeSpins.Count = Math.Max(0, freeSpins.Count - 1);
				return false;
			}

			foreach (Buff buff in buffs)
			{
				MeltingStickySymbolBuff melting = buff as MeltingStickySymbolBuff;
				if (melting != null && melting.AwardFreeSpins && melting.TurnsRemaining > 0)
				{
					return false;
				}
			}

			double cost = bet * user.BetMultiplier;
			if (string.IsNullOrEmpty(Config.BetResource))
			{
				user.Credits -= cost;
			}
			else
			{
				user.UpdateResource(new Resource { Name = Config.BetResource, Count = -cost });
			}
			return true;
		}

		private static double FreeSpinMultiplier(List<Buff> buffs)
		{
			double multiplier = 1;
			foreach (Buff buff in buffs)
			{
				FreeSpinMultiplierBuff freeSpinBuff = buff as FreeSpinMultiplierBuff;
				if (freeSpinBuff != null && freeSpinBuff.Multiplier > 0)
				{
					multiplier *= freeSpinBuff.Multiplier;
				}
			}
			return multiplier;
		}

		/// <summary>Pays the winnings into the user: experience to his experience, the rest as resources.</summary>
		protected void Grant(SpinResult result, User user)
		{
			foreach (Winning winning in result.Winnings)
			{
				Resource award = winning.Award;
				if (award == null || award.Count == 0)
				{
					continue;
				}
				if (award.Name == Payout.ExpReward)
				{
					GrantExp(result, award.Count, user);
				}
				else
				{
					user.UpdateResource(award);
				}
			}
		}

		protected void GrantExp(SpinResult result, double exp, User user)
		{
			if (exp <= 0)
			{
				return;
			}
			result.SpinExp += exp;
			user.Exp += exp;
			if (Config.GrantMachineXP)
			{
				user.UpdateResource(new Resource { Name = Config.Name + MachineXPSuffix, Count = exp });
			}
		}

		/// <summary>Melting wilds lose a turn each spin; those already melted are gone.</summary>
		private static void EndTurns(List<Buff> buffs)
		{
			foreach (Buff buff in buffs)
			{
				MeltingStickySymbolBuff melting = buff as MeltingStickySymbolBuff;
				if (melting != null && melting.TurnsRemaining > 0)
				{
					melting.TurnsRemaining--;
				}
			}
		}

		protected void RecordHits(List<List<Symbol>> window)
		{
			foreach (List<Symbol> reel in window)
			{
				foreach (Symbol symbol in reel)
				{
					Config.RecordSymbolHit(symbol);
				}
			}
		}

		#endregion

		#region Drawing

		/// <summary>
		/// The reel stops of the spin: from the prepared results of a managed machine, else from the reels'
		/// weights. A spin that wins nothing is drawn again up to RetryCount times; with luck, a second
		/// draw may be made and the better one kept.
		/// </summary>
		private List<int> Draw(SpinOptions options, List<Buff> buffs, double multiplier)
		{
			List<int> stops = DrawOnce(options);
			double credits = CreditsWon(stops, buffs, multiplier);

			for (int retry = 0; retry < options.RetryCount && credits <= 0; retry++)
			{
				stops = DrawOnce(options);
				credits = CreditsWon(stops, buffs, multiplier);
			}

			if (options.LuckFactor > 0 && NextDouble(options) < options.LuckFactor)
			{
				List<int> second = DrawOnce(options);
				if (CreditsWon(second, buffs, multiplier) > credits)
				{
					stops = second;
				}
			}

			return stops;
		}

		private List<int> DrawOnce(SpinOptions options)
		{
			if (options.ManagedMode && Config.IsManaged() && results != null && results.Results.Count > 0)
			{
				List<int> first = DrawManaged(options);
				if (options.Mode == ManagedMode.Normal)
				{
					return first;
				}

				List<int> second = DrawManaged(options);
				bool secondBetter = CreditsWon(second, null, 1) > CreditsWon(first, null, 1);
				return (options.Mode == ManagedMode.Up) == secondBetter ? second : first;
			}

			List<int> stops = new List<int>();
			for (int reel = 0; reel < Config.ReelCount; reel++)
			{
				stops.Add(Config.Layout[reel].PickStop(NextDouble(options)));
			}
			return stops;
		}

		private List<int> DrawManaged(SpinOptions options)
		{
			MachineResult picked = results.Pick(NextDouble(options));
			List<int> stops = new List<int>();
			for (int reel = 0; reel < Config.ReelCount; reel++)
			{
				int count = Config.Layout[reel].Count;
				int stop = reel < picked.Stops.Count ? picked.Stops[reel] : 0;
				stops.Add(((stop % count) + count) % count);
			}
			return stops;
		}

		protected double NextDouble(SpinOptions options)
		{
			return options.PRNG != null ? options.PRNG.NextDouble() : random.NextDouble();
		}

		/// <summary>Credits won by the stops, in bets.</summary>
		private double CreditsWon(List<int> stops, List<Buff> buffs, double multiplier)
		{
			double credits = 0;
			foreach (Winning winning in Evaluate(GetWindow(stops, buffs), multiplier))
			{
				if (winning.Payout.IsCredits)
				{
					credits += winning.Payout.Amount * winning.Multiplier;
				}
			}
			return credits;
		}

		#endregion

		#region Evaluation

		/// <summary>
		/// The visible symbols, per reel from the top row, of reels stopped at the stops;
		/// sticky symbols held by buffs cover theirs.
		/// </summary>
		protected List<List<Symbol>> GetWindow(List<int> stops, List<Buff> buffs)
		{
			if (stops == null || stops.Count != Config.ReelCount)
			{
				throw new ArgumentException("Expected " + Config.ReelCount + " reel stops");
			}

			List<List<Symbol>> window = new List<List<Symbol>>();
			for (int reel = 0; reel < Config.ReelCount; reel++)
			{
				List<Symbol> column = new List<Symbol>();
				for (int row = 0; row < Config.VisibleSymbolsPerReel; row++)
				{
					column.Add(Config.Layout[reel].SymbolAt(stops[reel] + row));
				}
				window.Add(column);
			}

			if (buffs != null)
			{
				foreach (Buff buff in buffs)
				{
					StickySymbolBuff sticky = buff as StickySymbolBuff;
					if (sticky != null && sticky.StuckSymbol != null
						&& sticky.X >= 0 && sticky.X < Config.ReelCount
						&& sticky.Y >= 0 && sticky.Y < Config.VisibleSymbolsPerReel)
					{
						window[sticky.X][sticky.Y] = sticky.StuckSymbol;
					}
				}
			}

			return window;
		}

		/// <summary>
		/// The winnings of a window: per payline the best payout of each reward type, then the scatters
		/// (the most symbols of each that pay), then each symbol paying on its own.
		/// </summary>
		protected List<Winning> Evaluate(List<List<Symbol>> window, double multiplier)
		{
			List<Winning> winnings = new List<Winning>();
			List<Payout> payouts = Config.Payouts;

			foreach (Payline payline in Config.Paylines)
			{
				List<Symbol> line = new List<Symbol>();
				for (int reel = 0; reel < payline.Rows.Count; reel++)
				{
					line.Add(window[reel][payline.Rows[reel]]);
				}

				Dictionary<string, WinningLine> best = new Dictionary<string, WinningLine>();
				foreach (Payout payout in payouts)
				{
					List<int> matched = null;
					if (payout is OrderedLinePayout)
					{
						matched = ((OrderedLinePayout)payout).Match(line);
					}
					else if (payout is UnorderedLinePayout)
					{
						matched = ((UnorderedLinePayout)payout).Match(line);
					}
					if (matched == null)
					{
						continue;
					}

					WinningLine current;
					if (best.TryGetValue(payout.RewardType, out current) && !IsBetter(payout, current.Payout))
					{
						continue;
					}

					WinningLine winning = new WinningLine
					{
						Payline = payline,
						Payout = payout,
						Multiplier = payout.ScalesWithBet ? multiplier : 1
					};
					foreach (int reel in matched)
					{
						winning.Symbols.Add(new SymbolWithPosition { x = reel, y = payline.Rows[reel], Symbol = line[reel] });
					}
					best[payout.RewardType] = winning;
				}
				winnings.AddRange(best.Values.Cast<Winning>());
			}

			Dictionary<string, WinningScatter> scatters = new Dictionary<string, WinningScatter>();
			List<string> scatterOrder = new List<string>();
			foreach (Payout payout in payouts)
			{
				if (!(payout is ScatterPayout))
				{
					continue;
				}

				List<SymbolWithPosition> found = FindInWindow(window, payout);
				if (found.Count < payout.Count)
				{
					continue;
				}

				string key = payout.Symbol.Name + "/" + payout.RewardType;
				WinningScatter current;
				if (scatters.TryGetValue(key, out current) && !IsBetter(payout, current.Payout))
				{
					continue;
				}
				if (current == null)
				{
					scatterOrder.Add(key);
				}
				scatters[key] = new WinningScatter
				{
					Payout = payout,
					Symbols = found,
					Multiplier = payout.ScalesWithBet ? multiplier : 1
				};
			}
			foreach (string key in scatterOrder)
			{
				winnings.Add(scatters[key]);
			}

			foreach (Payout payout in payouts)
			{
				if (!(payout is IndependantScatterPayout))
				{
					continue;
				}
				foreach (SymbolWithPosition symbol in FindInWindow(window, payout))
				{
					winnings.Add(new WinningIndependantScatter
					{
						Payout = payout,
						Pos = new Point2(symbol.x, symbol.y),
						Multiplier = payout.ScalesWithBet ? multiplier : 1
					});
				}
			}

			return winnings;
		}

		/// <summary>A payout is better than another of its reward type when it pays more, or as much for more symbols.</summary>
		private static bool IsBetter(Payout candidate, Payout current)
		{
			return candidate.Amount > current.Amount || (candidate.Amount == current.Amount && candidate.Count > current.Count);
		}

		private static List<SymbolWithPosition> FindInWindow(List<List<Symbol>> window, Payout payout)
		{
			List<SymbolWithPosition> found = new List<SymbolWithPosition>();
			for (int reel = 0; reel < window.Count; reel++)
			{
				for (int row = 0; row < window[reel].Count; row++)
				{
					if (payout.IsMatch(window[reel][row]))
					{
						found.Add(new SymbolWithPosition { x = reel, y = row, Symbol = window[reel][row] });
					}
				}
			}
			return found;
		}

		#endregion

		#region Anticipation and hype

		/// <summary>
		/// Once the anticipated symbols that landed on the first reels reach the config's count, the reels
		/// after the one that brought the count there are anticipated (those that can still show one).
		/// </summary>
		protected AnticipationResults GetAnticipation(List<List<Symbol>> window)
		{
			AnticipationResults anticipation = new AnticipationResults();
			AnticipationConfig config = Config.Anticipation;
			if (config == null || config.Symbols.Count == 0)
			{
				return anticipation;
			}

			int landed = 0;
			int fromReel = -1;
			for (int reel = 0; reel < window.Count && fromReel < 0; reel++)
			{
				landed += window[reel].Count(s => config.Symbols.Contains(s.Name));
				if (landed >= config.Count)
				{
					fromReel = reel + 1;
				}
			}
			if (fromReel < 0)
			{
				return anticipation;
			}

			for (int reel = fromReel; reel < window.Count; reel++)
			{
				if (Config.Layout[reel].Exists(s => config.Symbols.Contains(s.Symbol.Name)))
				{
					anticipation.Reels.Add(reel);
				}
			}
			if (anticipation.Reels.Count == 0)
			{
				return anticipation;
			}

			for (int reel = 0; reel < window.Count; reel++)
			{
				for (int row = 0; row < window[reel].Count; row++)
				{
					if (config.Symbols.Contains(window[reel][row].Name))
					{
						anticipation.Symbols.Add(new Vector2(reel, row));
					}
				}
			}
			anticipation.HitSound = config.HitSound;
			return anticipation;
		}

		/// <summary>
		/// A hint for presenting the spin, when the machine has hype chances: for a spin that pays credits,
		/// with its best payout; for one whose anticipation came to nothing, with the last anticipated reel.
		/// </summary>
		private HypeHint GetHypeHint(SpinResult result, double bet, User user)
		{
			if (Config.HypeChances == null || Config.HypeChances.Count == 0)
			{
				return null;
			}

			Winning best = null;
			foreach (Winning winning in result.Winnings)
			{
				if (winning.Payout.IsCredits && (best == null || winning.Award.Count > best.Award.Count))
				{
					best = winning;
				}
			}
			if (best != null)
			{
				return new HypeHint { ChanceMap = Config.HypeChances, Payout = best.Payout };
			}

			List<int> anticipated = result.AnticipationResults.Reels;
			bool triggered = result.Winnings.Exists(w => !w.Payout.IsCredits && w.Payout.RewardType != Payout.ExpReward);
			if (anticipated.Count > 0 && !triggered)
			{
				return new HypeHint
				{
					ChanceMap = Config.HypeChances,
					NearHit = new NearHit { ReelIndex = anticipated[anticipated.Count - 1] }
				};
			}
			return null;
		}

		#endregion
	}
}
