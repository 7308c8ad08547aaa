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
	/// The config of a single-line machine: a SlotConfig (see its XML) whose first payline is the line
	/// (the middle row when the config has none), with these parts besides:
	/// <code>
	/// &lt;PayoutConfigs&gt;
	///   &lt;PayoutConfig Symbol="Seven[,Other]" Count="3" [RewardType="Credits"] Weight="2" /&gt;
	///   &lt;PayoutConfig Loss="true" Weight="700" /&gt;
	/// &lt;/PayoutConfigs&gt;
	/// &lt;LossConfigs&gt;&lt;LossConfig Pattern="Seven,Seven,*" Weight="5" /&gt;&lt;LossConfig Pattern="*,*,*" Weight="95" /&gt;&lt;/LossConfigs&gt;
	/// &lt;SeedConfigs&gt;&lt;SeedConfig Seeds="12345,67890" /&gt;&lt;/SeedConfigs&gt;
	/// &lt;MysterySymbols&gt;&lt;MysterySymbol Symbol="Mystery" Substitutes="Seven,Bar" Weights="1,3" /&gt;&lt;/MysterySymbols&gt;
	/// </code>
	/// PayoutConfigs and LossConfigs may be repeated, one element per variant (the first is variant 0), as
	/// may SeedConfig (the seeds a new player's first spins are drawn from). Without PayoutConfigs a spin
	/// draws the reels from their weights alone.
	/// </summary>
	public class SingleLineSlotConfig : SlotConfig
	{
		public SingleLineSlotConfig(Stream xml)
		{
			XElement root = XDocument.Load(xml).Root;
			Load(root);
			LoadSingleLine(root);
		}

		/// <summary>Whether a losing spin may show the same line as the loss before it.</summary>
		public bool AllowDuplicateResultsForLosses { get; set; }

		/// <summary>How likely each outcome is.</summary>
		public ExperimentalConfig<List<PayoutConfig>> PayoutConfigs { get; private set; }

		/// <summary>The kinds of losses and how likely each is.</summary>
		public ExperimentalConfig<List<LossConfig>> LossConfigVariants { get; private set; }

		public ExperimentalConfig<List<uint>> SeedConfigVariants { get; private set; }

		/// <summary>Seeds a new player's spins start from; empty for none.</summary>
		public List<uint> SeedConfig
		{
			get { return SeedConfigVariants.Current; }
		}

		public List<MysterySymbolConfig> MysterySymbolConfigs { get; private set; }

		/// <summary>The machine's one payline.</summary>
		public Payline Line
		{
			get { return Paylines[0]; }
		}

		/// <summary>The sound of a win of win credits at a bet; null when none is set for it.</summary>
		public string GetWinSound(double win, double bet)
		{
			if (win <= 0 || bet <= 0 || WinSounds == null)
			{
				return null;
			}

			double ratio = win / bet;
			foreach (WinSound sound in WinSounds)
			{
				if (ratio >= sound.MinWin && ratio < sound.MaxWin)
				{
					return sound.SoundName;
				}
			}
			return null;
		}

		private void LoadSingleLine(XElement root)
		{
			if (PaylineVariants.Variants.Count == 0 || PaylineVariants.Variants.Exists(v => v.Count == 0))
			{
				List<int> middle = Enumerable.Repeat(VisibleSymbolsPerReel / 2, ReelCount).ToList();
				List<List<Payline>> lines = PaylineVariants.Variants.Select(v => v.Count > 0 ? v : new List<Payline> { new Payline(middle, VisibleSymbolsPerReel) }).ToList();
				if (lines.Count == 0)
				{
					lines.Add(new List<Payline> { new Payline(middle, VisibleSymbolsPerReel) });
				}
				PaylineVariants = new ExperimentalConfig<List<Payline>>(lines);
			}

			PayoutConfigs = new ExperimentalConfig<List<PayoutConfig>>(AtLeastOne(root.Elements("PayoutConfigs").Select(ParsePayoutConfigs).ToList()));

			LossConfigVariants = new ExperimentalConfig<List<LossConfig>>(AtLeastOne(root.Elements("LossConfigs").Select(e => e.Elements("LossConfig").Select(ParseLossConfig).ToList()).ToList()));

			List<List<uint>> seeds = new List<List<uint>>();
			XElement seedList = root.Element("SeedConfigs");
			if (seedList != null)
			{
				foreach (XElement e in seedList.Elements("SeedConfig"))
				{
					seeds.Add(Names((string)e.Attribute("Seeds") ?? e.Value).Select(s => uint.Parse(s, CultureInfo.InvariantCulture)).ToList());
				}
			}
			SeedConfigVariants = new ExperimentalConfig<List<uint>>(AtLeastOne(seeds));

			MysterySymbolConfigs = new List<MysterySymbolConfig>();
			XElement mysteryList = root.Element("MysterySymbols");
			if (mysteryList != null)
			{
				foreach (XElement e in mysteryList.Elements("MysterySymbol"))
				{
					MysterySymbolConfig mystery = new MysterySymbolConfig
					{
						Symbol = (string)e.Attribute("Symbol"),
						Substitutes = Names((string)e.Attribute("Substitutes")),
						Weights = Names((string)e.Attribute("Weights")).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToList()
					};
					CheckSymbol(mystery.Symbol);
					mystery.Substitutes.ForEach(CheckSymbol);
					MysterySymbolConfigs.Add(mystery);
				}
			}

			PayoutConfigs.SetVariant(0);
			LossConfigVariants.SetVariant(0);
			SeedConfigVariants.SetVariant(0);
		}

		private List<PayoutConfig> ParsePayoutConfigs(XElement list)
		{
			List<PayoutConfig> configs = new List<PayoutConfig>();
			foreach (XElement e in list.Elements("PayoutConfig"))
			{
				PayoutConfig config = new PayoutConfig
				{
					IsLoss = (bool?)e.Attribute("Loss") ?? false,
					Symbols = Names((string)e.Attribute("Symbol") ?? (string)e.Attribute("Symbols")),
					Count = (int?)e.Attribute("Count") ?? 0,
					RewardType = (string)e.Attribute("RewardType"),
					Weight = (double?)e.Attribute("Weight") ?? 0
				};
				if (!config.IsLoss && !PayoutVariants.Variants.Exists(v => config.FindPayout(v) != null))
				{
					throw new InvalidDataException("Slot config " + Name + " has a payout config for no payout: " + config.Count + " x " + string.Join(",", config.Symbols.ToArray()));
				}
				configs.Add(config);
			}
			return configs;
		}

		private LossConfig ParseLossConfig(XElement e)
		{
			LossConfig loss = new LossConfig { Weight = (double?)e.Attribute("Weight") ?? 1 };
			foreach (string name in ((string)e.Attribute("Pattern") ?? string.Empty).Split(','))
			{
				string symbol = name.Trim();
				if (symbol.Length == 0 || symbol == LossConfig.AnySymbol)
				{
					loss.Pattern.Add(null);
				}
				else
				{
					CheckSymbol(symbol);
					loss.Pattern.Add(symbol);
				}
			}
			return loss;
		}

		private void CheckSymbol(string name)
		{
			if (string.IsNullOrEmpty(name) || !Symbols.Exists(s => s.Name == name))
			{
				throw new InvalidDataException("Slot config " + Name + " names an unknown symbol: " + name);
			}
		}

		private static List<T> AtLeastOne<T>(List<T> variants) where T : new()
		{
			if (variants.Count == 0)
			{
				variants.Add(new T());
			}
			return variants;
		}

		private static List<string> Names(string list)
		{
			if (string.IsNullOrEmpty(list))
			{
				return new List<string>();
			}
			return list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
		}
	}
}
