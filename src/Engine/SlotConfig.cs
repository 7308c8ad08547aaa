/*
 * Reads a slot machine's settings from an XML document into properties, and throws
 * InvalidDataException when the structure is wrong. Load first reads the root attributes with
 * their defaults. It then parses the symbol lists, then reels and payouts resolved against the
 * symbol list of the same variant index, so symbols must be parsed before anything that names
 * them. Each repeatable section becomes an ExperimentalConfig, the plain properties return its
 * Current, and Load puts all five on variant 0 at the end. Bets fall back to the game's bets when
 * the machine has none, and symbol hit counts are mutable state kept apart from the loaded
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Engine.Config;

namespace Engine
{
	/// <summary>
	/// A slot machine's config, read from its XML:
	/// <code>
	/// &lt;SlotConfig Name="..." VisibleSymbolsPerReel="3" [settings as attributes, see Load]&gt;
	///   &lt;Symbols&gt;&lt;Symbol Name="Seven" Type="Standard" ArtAsset="symbol_seven" HitSound="" ... /&gt;&lt;/Symbols&gt;
	///   &lt;Reels&gt;&lt;Reel Symbols="Seven,Blank,Bar" Weights="1,4,2" /&gt;...&lt;/Reels&gt;
	///   &lt;Paylines&gt;&lt;Payline Rows="1,1,1" /&gt;...&lt;/Paylines&gt;
	///   &lt;Payouts&gt;&lt;Payout Type="Ordered|Unordered|Scatter|Independent" Symbol="Seven[,Other]" Count="3" Amount="50" RewardType="Credits" /&gt;&lt;/Payouts&gt;
	///   &lt;Anticipation Symbols="BonusRound" Count="2" HitSound="" /&gt;
	///   &lt;Bets&gt;&lt;Bet BetAmount="10" Level="1" /&gt;&lt;/Bets&gt;
	///   &lt;SuperSymbols&gt;&lt;SuperSymbol Symbol="..." Size="2" /&gt;&lt;/SuperSymbols&gt;
	///   &lt;MechanicWeights&gt;&lt;Mechanic Symbols="..." Weights="..." /&gt;&lt;/MechanicWeights&gt;
	///   &lt;WinMessages&gt;&lt;WinMessage Minimum="5" Maximum="10"&gt;&lt;Message&gt;...&lt;/Message&gt;&lt;/WinMessage&gt;&lt;/WinMessages&gt;
	///   &lt;WinSounds&gt;&lt;WinSound MinWin="0" MaxWin="5" SoundName="..." /&gt;&lt;/WinSounds&gt;
	///   &lt;Hype RespinSingle="0.1" RespinAll="0" SuperSpin="0" SlowTease="0" /&gt;
	///   &lt;Bonus Type="MoneyBags" NumPicks="3"&gt;&lt;Prize Value="5" Weight="10" /&gt;&lt;/Bonus&gt; (see BonusBaseConfig)
	///   &lt;ProgressiveBonus Rows="4"&gt;...&lt;/ProgressiveBonus&gt; (a progressive machine's bonus at a qualifying bet, as Bonus)
	/// &lt;/SlotConfig&gt;
	/// </code>
	/// Symbols, Reels, Paylines, Payouts and Anticipation may be repeated, one element per variant of the
	/// machine's experiment; the first is variant 0. Only Symbols and Reels are required.
	/// A reel strip's weights say how likely the reel stops with each stop on its top row (all 1 when left out).
	/// Payout Amounts of Credits and Exp are per credit bet; other rewards are counts.
	/// </summary>
	public class SlotConfig
	{
		/// <summary>
		/// Keyed by symbol name, not by Symbol instance, so same-named symbols of different
		/// variants share one count.
		/// </summary>
		private readonly Dictionary<string, int> symbolHitCounts = new Dictionary<string, int>();
		/// <summary>
		/// Kept sorted by BetAmount by OverrideBets; an empty list means the machine uses the
		/// game's bets.
		/// </summary>
		private List<Bet> bets = new List<Bet>();

		/// <summary>
		/// Leaves every property unset; a subclass using it must call Load itself.
		/// </summary>
		protected SlotConfig()
		{
		}

		public SlotConfig(Stream xml)
		{
			// Malformed XML fails inside XDocument.Load; Load then validates the root and its
			// contents.
			Load(XDocument.Load(xml).Root);
		}

		#region Identity

		public string Name { get; protected set; }

		/// <summary>The resource bets are taken from; null or empty for credits.</summary>
		public string BetResource { get; protected set; }

		/// <summary>Prefix of the machine UI prefab ("Classic" → ClassicMachineSpecificUI); null for the game's default.</summary>
		public string MachineUIType { get; set; }

		public bool HasCustomInfoDialog { get; protected set; }

		/// <summary>"Quick", "SelectMultiplier", or empty for the standard transition.</summary>
		public string FreespinTransition { get; protected set; }

		#endregion

		#region Reels and symbols

		public int ReelCount { get; protected set; }

		public int VisibleSymbolsPerReel { get; protected set; }

		public List<WeightedReelLayout> Layout
		{
			get { return LayoutVariants.Current; }
		}

		public List<Symbol> Symbols
		{
			get { return SymbolVariants.Current; }
		}

		/// <summary>Comma-separated strip index each reel shows first; empty for random.</summary>
		public string ReelStartPositions { get; protected set; }

		/// <summary>Backgrounds drawn behind symbols, one picked at random per symbol.</summary>
		public List<string> SymbolBG { get; protected set; }

		public List<SuperSymbol> SuperSymbols { get; protected set; }

		/// <summary>Symbol draws of the machine's mechanics; row 0 fills SuperStack symbols.</summary>
		public List<List<WeightedSymbol>> MechanicWeights { get; protected set; }

		public bool AvoidEdgeWilds { get; protected set; }

		public bool ClassicSlotsLayout { get; protected set; }

		#endregion

		#region Lines and payouts

		public List<Payline> Paylines
		{
			get { return PaylineVariants.Current; }
		}

		public List<Payout> Payouts
		{
			get { return PayoutVariants.Current; }
		}

		public AnticipationConfig Anticipation
		{
			get { return AnticipationVariant.Current; }
		}

		/// <summary>Chance of each hype moment for a spin that wins or nearly triggers a feature; empty for none.</summary>
		public Dictionary<HypeType, double> HypeChances { get; protected set; }

		/// <summary>The machine's bonus game; null when it has none.</summary>
		public BonusBaseConfig Bonus { get; protected set; }

		/// <summary>The bonus a progressive machine plays at a qualifying bet, on its Progressive screen; null when it has none.</summary>
		public BonusBaseConfig ProgressiveBonus { get; protected set; }

		#endregion

		#region Bets and experience

		/// <summary>The machine's own bets, lowest first; the game's bets when the machine has none.</summary>
		public List<Bet> Bets
		{
			// The game's list is fetched on every read rather than cached here.
			get { return HasOwnBets ? bets : GameConfig.Instance.GetBetsForLevel(int.MaxValue); }
		}

		public bool HasOwnBets
		{
			get { return bets.Count > 0; }
		}

		public void OverrideBets(List<Bet> overrides)
		{
			// Null clears the list, so HasOwnBets turns false and Bets falls back to the game's.
			// Otherwise a sorted copy is stored, so the caller's list is not aliased: amounts
			// 50,10,25 are kept as 10,25,50.
			bets = overrides == null ? new List<Bet>() : overrides.OrderBy(b => b.BetAmount).ToList();
		}

		/// <summary>Whether spins add to the machine's own experience.</summary>
		public bool GrantMachineXP { get; set; }

		public int MachineRarity { get; set; }

		private bool managed;

		/// <summary>Whether the machine draws from prepared results.</summary>
		public bool IsManaged()
		{
			return managed;
		}

		#endregion

		#region Variants

		public int MachineVariants { get; protected set; }

		public ExperimentalConfig<List<Symbol>> SymbolVariants { get; protected set; }
		public ExperimentalConfig<List<WeightedReelLayout>> LayoutVariants { get; protected set; }
		public ExperimentalConfig<AnticipationConfig> AnticipationVariant { get; protected set; }
		public ExperimentalConfig<List<Payline>> PaylineVariants { get; protected set; }
		public ExperimentalConfig<List<Payout>> PayoutVariants { get; protected set; }

		#endregion

		#region Timing and presentation

		/// <summary>Reel speed in symbols per second.</summary>
		public float SpinningSpeed { get; protected set; }

		public float SpinTimeBeforeFirstStop { get; protected set; }
		public float SpinTimeBetweenEachStop { get; protected set; }
		public float AnticipationSpinningSpeed { get; protected set; }
		public float AnticipationSpinTimeBetweenEachStop { get; protected set; }
		public bool StopMusicBeforeFinalReel { get; protected set; }

		/// <summary>The machine plays its spins by itself (a free-spin machine).</summary>
		public bool AutoSpin { get; protected set; }

		public bool DisableDragSpin { get; protected set; }
		public bool AutoSpinMusicStop { get; protected set; }
		public bool SpinMusicInstantStop { get; protected set; }
		public bool FullStopOnSpinClick { get; protected set; }
		public int ModulusAlignedSwaps { get; protected set; }

		/// <summary>0 keeps the reel's own bounce.</summary>
		public float StopBounceDistance { get; protected set; }

		public float StopBounceDownTime { get; protected set; }
		public float StopBounceUpTime { get; protected set; }

		#endregion

		#region Stickies and experience display

		public string StickyPattern { get; protected set; }

		/// <summary>"a:b[:c]": the last number is how many melting states a sticky wild has.</summary>
		public string StickyClearPattern { get; protected set; }

		public bool DisableExpDoobers { get; protected set; }

		/// <summary>How many times each symbol landed in view since the last reset.</summary>
		public int GetSymbolHitCount(string symbolName)
		{
			int count;
			// An unknown name reads as 0 and adds no entry.
			return symbolHitCounts.TryGetValue(symbolName, out count) ? count : 0;
		}

		public void RecordSymbolHit(Symbol symbol)
		{
			if (symbol == null)
			{
				return;
			}
			int count;
			// TryGetValue leaves count at 0 when the name is missing, so the first hit stores 1.
			symbolHitCounts.TryGetValue(symbol.Name, out count);
			symbolHitCounts[symbol.Name] = count + 1;
		}

		public void ResetSymbolHitCounts()
		{
			symbolHitCounts.Clear();
		}

		#endregion

		#region Wins

		/// <summary>Win, in times the bet, from which a win is big.</summary>
		public double BigWinThreshold { get; protected set; }

		public double MegaWinThreshold { get; protected set; }
		public double UltraWinThreshold { get; protected set; }
		public List<WinMessageConfig> WinMessages { get; protected set; }
		public List<WinSound> WinSounds { get; protected set; }

		#endregion

		#region Loading

		/// <summary>Reads the config from its root element.</summary>
		protected void Load(XElement root)
		{
			if (root == null)
			{
				throw new InvalidDataException("Slot config is empty");
			}

			// Name is read first because every later error message includes it.
			Name = (string)root.Attribute("Name");
			if (string.IsNullOrEmpty(Name))
			{
				throw new InvalidDataException("Slot config has no Name");
			}

			BetResource = (string)root.Attribute("BetResource");
			MachineUIType = (string)root.Attribute("MachineUIType");
			HasCustomInfoDialog = Bool(root, "HasCustomInfoDialog", false);
			// Missing string attributes become empty strings rather than null here, unlike
			// BetResource and MachineUIType.
			FreespinTransition = (string)root.Attribute("FreespinTransition") ?? string.Empty;
			// Must be set before paylines are parsed, since ParsePayline checks rows against it.
			VisibleSymbolsPerReel = Int(root, "VisibleSymbolsPerReel", 3);
			ReelStartPositions = (string)root.Attribute("ReelStartPositions") ?? string.Empty;
			SymbolBG = Names((string)root.Attribute("SymbolBG"));
			AvoidEdgeWilds = Bool(root, "AvoidEdgeWilds", false);
			ClassicSlotsLayout = Bool(root, "ClassicSlotsLayout", false);
			managed = Bool(root, "Managed", false);
			MachineVariants = Int(root, "MachineVariants", 1);

			SpinningSpeed = Float(root, "SpinningSpeed", 25f);
			SpinTimeBeforeFirstStop = Float(root, "SpinTimeBeforeFirstStop", 1f);
			SpinTimeBetweenEachStop = Float(root, "SpinTimeBetweenEachStop", 0.3f);
			AnticipationSpinningSpeed = Float(root, "AnticipationSpinningSpeed", 40f);
			// Both spellings of the attribute are accepted; the first spelling wins, then the
			// second, then 1.5.
			AnticipationSpinTimeBetweenEachStop = Float(root, "AnticipationSpinTimeBetweenEachStop", Float(root, "AnticiationSpinTimeBetweenEachStop", 1.5f));
			StopMusicBeforeFinalReel = Bool(root, "StopMusicBeforeFinalReel", false);
			AutoSpin = Bool(root, "AutoSpin", false);
			DisableDragSpin = Bool(root, "DisableDragSpin", false);
			AutoSpinMusicStop = Bool(root, "AutoSpinMusicStop", false);
			SpinMusicInstantStop = Bool(root, "SpinMusicInstantStop", false);
			FullStopOnSpinClick = Bool(root, "FullStopOnSpinClick", false);
			ModulusAlignedSwaps = Int(root, "ModulusAlignedSwaps", 0);
			StopBounceDistance = Float(root, "StopBounceDistance", 0f);
			StopBounceDownTime = Float(root, "StopBounceDownTime", 0f);
			StopBounceUpTime = Float(root, "StopBounceUpTime", 0f);

			StickyPattern = (string)root.Attribute("StickyPattern") ?? string.Empty;
			StickyClearPattern = (string)root.Attribute("StickyClearPattern") ?? string.Empty;
			DisableExpDoobers = Bool(root, "DisableExpDoobers", false);

			// Thresholds are in times the bet, defaulting to 10, 25 and 50.
			BigWinThreshold = Double(root, "BigWinThreshold", 10);
			MegaWinThreshold = Double(root, "MegaWinThreshold", 25);
			UltraWinThreshold = Double(root, "UltraWinThreshold", 50);

			// Each Symbols element is one variant. Only variant 0 is required to be non-empty.
			List<List<Symbol>> symbolVariants = root.Elements("Symbols").Select(ParseSymbols).ToList();
			if (symbolVariants.Count == 0 || symbolVariants[0].Count == 0)
			{
				throw new InvalidDataException("Slot config " + Name + " has no symbols");
			}
			SymbolVariants = new ExperimentalConfig<List<Symbol>>(symbolVariants);

			List<WeightedReelLayout> firstLayout = null;
			List<List<WeightedReelLayout>> layoutVariants = new List<List<WeightedReelLayout>>();
			// Pairs the n-th Reels element with the n-th Symbols element. With 2 Symbols and 3
			// Reels elements, the third layout is resolved against variant 0's symbols.
			int variant = 0;
			foreach (XElement reels in root.Elements("Reels"))
			{
				List<Symbol> symbols = SymbolsOfVariant(symbolVariants, variant++);
				List<WeightedReelLayout> layout = reels.Elements("Reel").Select(r => ParseReel(r, symbols)).ToList();
				layoutVariants.Add(layout);
				if (firstLayout == null)
				{
					firstLayout = layout;
				}
			}
			// Only the first layout is checked for emptiness here; the count check below catches
			// other layouts of the wrong size.
			if (firstLayout == null || firstLayout.Count == 0)
			{
				throw new InvalidDataException("Slot config " + Name + " has no reels");
			}
			LayoutVariants = new ExperimentalConfig<List<WeightedReelLayout>>(layoutVariants);
			// A ReelCount attribute overrides the first layout's size. Every layout must then have
			// exactly that many reels, so ReelCount="5" with a 3-reel layout throws. It must be
			// set before paylines, which need one row per reel.
			ReelCount = Int(root, "ReelCount", firstLayout.Count);
			foreach (List<WeightedReelLayout> layout in layoutVariants)
			{
				if (layout.Count != ReelCount)
				{
					throw new InvalidDataException("Slot config " + Name + " has " + layout.Count + " reels in a layout of a " + ReelCount + "-reel machine");
				}
			}

			// Paylines name no symbols, so they are not paired with symbol variants; with no
			// Paylines element, variant 0 is an empty list.
			List<List<Payline>> paylineVariants = root.Elements("Paylines").Select(p => p.Elements("Payline").Select(ParsePayline).ToList()).ToList();
			if (paylineVariants.Count == 0)
			{
				paylineVariants.Add(new List<Payline>());
			}
			PaylineVariants = new ExperimentalConfig<List<Payline>>(paylineVariants);

			List<List<Payout>> payoutVariants = new List<List<Payout>>();
			// Reset so the n-th Payouts element pairs with the n-th Symbols element, with the same
			// fallback to variant 0.
			variant = 0;
			foreach (XElement payouts in root.Elements("Payouts"))
			{
				List<Symbol> symbols = SymbolsOfVariant(symbolVariants, variant++);
				payoutVariants.Add(payouts.Elements("Payout").Select(p => ParsePayout(p, symbols)).ToList());
			}
			if (payoutVariants.Count == 0)
			{
				payoutVariants.Add(new List<Payout>());
			}
			PayoutVariants = new ExperimentalConfig<List<Payout>>(payoutVariants);

			List<AnticipationConfig> anticipationVariants = root.Elements("Anticipation").Select(ParseAnticipation).ToList();
			if (anticipationVariants.Count == 0)
			{
				// The default is derived from variant 0's payouts only.
				anticipationVariants.Add(DefaultAnticipation(payoutVariants[0]));
			}
			AnticipationVariant = new ExperimentalConfig<AnticipationConfig>(anticipationVariants);

			XElement betList = root.Element("Bets");
			if (betList != null)
			{
				// BetAmount is required: casting a missing attribute to double throws. Level
				// defaults to 1. An empty Bets element gives an empty list, so the game's bets are
				// used.
				OverrideBets(betList.Elements("Bet").Select(e => new Bet
				{
					BetAmount = (double)e.Attribute("BetAmount"),
					Level = Int(e, "Level", 1)
				}).ToList());
			}

			// Resolved against variant 0's symbols regardless of the current variant; Size
			// defaults to 2.
			SuperSymbols = Children(root, "SuperSymbols", "SuperSymbol").Select(e => new SuperSymbol
			{
				Symbol = FindSymbol(symbolVariants[0], (string)e.Attribute("Symbol")),
				Size = Int(e, "Size", 2)
			}).ToList();

			// Each Mechanic row uses a reel's Symbols and Weights format, so weights default to 1
			// and a count mismatch throws.
			MechanicWeights = Children(root, "MechanicWeights", "Mechanic").Select(e => (List<WeightedSymbol>)ParseReel(e, symbolVariants[0])).ToList();

			// A missing Minimum or Maximum leaves that end open, at 0 or double.MaxValue.
			WinMessages = Children(root, "WinMessages", "WinMessage").Select(e => new WinMessageConfig
			{
				Minimum = Double(e, "Minimum", 0),
				Maximum = Double(e, "Maximum", double.MaxValue),
				Messages = e.Elements("Message").Select(m => m.Value).ToList()
			}).ToList();

			WinSounds = Children(root, "WinSounds", "WinSound").Select(e => new WinSound
			{
				MinWin = Double(e, "MinWin", 0),
				MaxWin = Double(e, "MaxWin", double.MaxValue),
				SoundName = (string)e.Attribute("SoundName") ?? string.Empty
			}).ToList();

			// Each hype type is read from an attribute named by its ToString, and only positive
			// chances are stored. RespinSingle="0.1" RespinAll="0" leaves RespinSingle at 0.1 as
			// the only entry.
			HypeChances = new Dictionary<HypeType, double>();
			XElement hype = root.Element("Hype");
			if (hype != null)
			{
				foreach (HypeType type in HypeTypeHelper.AllTypes())
				{
					double chance = Double(hype, type.ToString(), 0);
					if (chance > 0)
					{
						HypeChances[type] = chance;
					}
				}
			}

			// A missing element is passed to Read as null.
			Bonus = BonusBaseConfig.Read(root.Element("Bonus"), Name);
			ProgressiveBonus = BonusBaseConfig.Read(root.Element("ProgressiveBonus"), Name);

			// After loading, every variant set starts on variant 0, so the plain properties return
			// the first element of each section.
			SymbolVariants.SetVariant(0);
			LayoutVariants.SetVariant(0);
			PaylineVariants.SetVariant(0);
			PayoutVariants.SetVariant(0);
			AnticipationVariant.SetVariant(0);
		}

		private List<Symbol> ParseSymbols(XElement list)
		{
			List<Symbol> symbols = new List<Symbol>();
			foreach (XElement e in list.Elements("Symbol"))
			{
				// Names must be present, but duplicates are not rejected; FindSymbol then resolves
				// a duplicate to its first occurrence.
				string name = (string)e.Attribute("Name");
				if (string.IsNullOrEmpty(name))
				{
					throw new InvalidDataException("Slot config " + Name + " has a symbol without a Name");
				}
				// Type defaults to Symbol.StandardType, and ArtAsset defaults from the lower-cased
				// name, so "Seven" gets "symbol_seven".
				symbols.Add(new Symbol
				{
					Name = name,
					Type = (string)e.Attribute("Type") ?? Symbol.StandardType,
					ConnectedSymbol = Bool(e, "ConnectedSymbol", false),
					ArtAsset = (string)e.Attribute("ArtAsset") ?? "symbol_" + name.ToLowerInvariant(),
					HitSound = (string)e.Attribute("HitSound") ?? string.Empty,
					MatchAnimationType = (string)e.Attribute("MatchAnimationType") ?? string.Empty,
					MatchAnimation = (string)e.Attribute("MatchAnimation") ?? string.Empty,
					AnticipationAnimation = (string)e.Attribute("AnticipationAnimation") ?? string.Empty,
					RespinAnimation = (string)e.Attribute("RespinAnimation") ?? string.Empty
				});
			}
			return symbols;
		}

		private WeightedReelLayout ParseReel(XElement e, List<Symbol> symbols)
		{
			List<string> names = Names((string)e.Attribute("Symbols"));
			List<string> weights = Names((string)e.Attribute("Weights"));
			// A reel needs at least one symbol. Weights are optional, but when given there must be
			// one per symbol: 3 symbols with 2 weights throws.
			if (names.Count == 0)
			{
				throw new InvalidDataException("Slot config " + Name + " has a reel without Symbols");
			}
			if (weights.Count > 0 && weights.Count != names.Count)
			{
				throw new InvalidDataException("Slot config " + Name + " has a reel of " + names.Count + " symbols with " + weights.Count + " weights");
			}

			WeightedReelLayout reel = new WeightedReelLayout();
			for (int i = 0; i < names.Count; i++)
			{
				// Weights are parsed with the invariant culture, so "0.5" is read the same on
				// every machine; a non-number throws FormatException.
				reel.Add(new WeightedSymbol
				{
					Symbol = FindSymbol(symbols, names[i]),
					Weight = weights.Count > 0 ? double.Parse(weights[i], CultureInfo.InvariantCulture) : 1
				});
			}
			return reel;
		}

		private Payline ParsePayline(XElement e)
		{
			// Rows come from the Rows attribute or, when it is missing, from the element's text.
			// Each row is a 0-based index into the visible rows.
			List<int> rows = Names((string)e.Attribute("Rows") ?? e.Value).Select(r => int.Parse(r, CultureInfo.InvariantCulture)).ToList();
			// With 5 reels and 3 visible rows, "1,1,1,1,1" passes, while "0,1,3,1,0" throws
			// because 3 is not below 3.
			if (rows.Count != ReelCount || rows.Exists(r => r < 0 || r >= VisibleSymbolsPerReel))
			{
				throw new InvalidDataException("Slot config " + Name + " has a payline not of one visible row per reel: " + string.Join(",", rows.Select(r => r.ToString()).ToArray()));
			}
			return new Payline(rows, VisibleSymbolsPerReel);
		}

		private Payout ParsePayout(XElement e, List<Symbol> symbols)
		{
			// Symbol takes precedence over Symbols. Each name must exist in this variant's
			// symbols.
			List<Symbol> matching = Names((string)e.Attribute("Symbol") ?? (string)e.Attribute("Symbols")).Select(n => FindSymbol(symbols, n)).ToList();
			if (matching.Count == 0)
			{
				throw new InvalidDataException("Slot config " + Name + " has a payout without a Symbol");
			}

			Payout payout;
			// Type defaults to Ordered; Line and AnyLine are accepted as other names for Ordered
			// and Unordered.
			string type = (string)e.Attribute("Type") ?? "Ordered";
			switch (type)
			{
			case "Ordered":
			case "Line":
				payout = new OrderedLinePayout(matching);
				break;
			case "Unordered":
			case "AnyLine":
				payout = new UnorderedLinePayout(matching);
				break;
			case "Scatter":
				payout = new ScatterPayout(matching);
				break;
			case "Independent":
				payout = new IndependantScatterPayout(matching);
				break;
			default:
				throw new InvalidDataException("Slot config " + Name + " has a payout of unknown Type " + type);
			}

			// Count defaults to 1 and Amount to 0.
			payout.Count = Int(e, "Count", 1);
			payout.Amount = Double(e, "Amount", 0);
			payout.RewardType = (string)e.Attribute("RewardType") ?? Resource.CreditsType;
			// Credits and Exp payouts scale with the bet unless ScalesWithBet says otherwise;
			// other reward types default to not scaling.
			payout.ScalesWithBet = Bool(e, "ScalesWithBet", payout.RewardType == Resource.CreditsType || payout.RewardType == Payout.ExpReward);
			return payout;
		}

		private AnticipationConfig ParseAnticipation(XElement e)
		{
			// Count defaults to 2, and an empty or missing HitSound becomes null rather than an
			// empty string.
			return new AnticipationConfig
			{
				Symbols = Names((string)e.Attribute("Symbols")),
				Count = Int(e, "Count", 2),
				HitSound = string.IsNullOrEmpty((string)e.Attribute("HitSound")) ? null : (string)e.Attribute("HitSound")
			};
		}

		/// <summary>Without an Anticipation element, the symbols of the scatters that trigger a feature are anticipated.</summary>
		private static AnticipationConfig DefaultAnticipation(List<Payout> payouts)
		{
			AnticipationConfig config = new AnticipationConfig();
			bool triggerFound = false;
			foreach (Payout payout in payouts)
			{
				// Only scatter payouts with rewards other than credits and Exp count as feature
				// triggers. With none found, the config keeps AnticipationConfig's own defaults.
				if (payout is ScatterPayout && !payout.IsCredits && payout.RewardType != Payout.ExpReward)
				{
					foreach (Symbol symbol in payout.GetMatchingSymbols())
					{
						// Symbols shared by several triggers are added once.
						if (!config.Symbols.Contains(symbol.Name))
						{
							config.Symbols.Add(symbol.Name);
						}
					}
					// from one short of the smallest trigger
					config.Count = triggerFound ? Math.Min(config.Count, Math.Max(1, payout.Count - 1)) : Math.Max(1, payout.Count - 1);
					triggerFound = true;
				}
			}
			return config;
		}

		private Symbol FindSymbol(List<Symbol> symbols, string name)
		{
			// Matching is exact and case-sensitive, and the first symbol with the name wins.
			Symbol symbol = symbols.Find(s => s.Name == name);
			if (symbol == null)
			{
				throw new InvalidDataException("Slot config " + Name + " names an unknown symbol: " + name);
			}
			return symbol;
		}

		private static List<Symbol> SymbolsOfVariant(List<List<Symbol>> symbolVariants, int variant)
		{
			// Variants beyond the number of Symbols elements reuse variant 0's symbols.
			return variant < symbolVariants.Count ? symbolVariants[variant] : symbolVariants[0];
		}

		private static IEnumerable<XElement> Children(XElement root, string listName, string itemName)
		{
			XElement list = root.Element(listName);
			// A missing list element yields an empty sequence, so optional sections load as empty
			// lists rather than null.
			return list == null ? Enumerable.Empty<XElement>() : list.Elements(itemName);
		}

		private static List<string> Names(string list)
		{
			if (string.IsNullOrEmpty(list))
			{
				return new List<string>();
			}
			// Splits on commas, trims, and drops blanks, so " Seven, ,Bar " gives Seven and Bar.
			return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
		}

		private static bool Bool(XElement e, string name, bool fallback)
		{
			// A missing attribute converts to null and takes the fallback; a present but malformed
			// value throws FormatException from the XML conversion.
			return (bool?)e.Attribute(name) ?? fallback;
		}

		private static int Int(XElement e, string name, int fallback)
		{
			return (int?)e.Attribute(name) ?? fallback;
		}

		private static float Float(XElement e, string name, float fallback)
		{
			return (float?)e.Attribute(name) ?? fallback;
		}

		private static double Double(XElement e, string name, double fallback)
		{
			return (double?)e.Attribute(name) ?? fallback;
		}

		#endregion
	}
}
