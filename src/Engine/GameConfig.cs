/*
 * Reads the static game tables from XML into one lazily created instance and answers questions
 * about them: level progress, bets unlocked per level, luck per experiment variant, progressives,
 * tournaments, wheel rewards, quests and achievement groups. Instance builds the object with
 * defaults, then calls LoadConfig once on the bundled resource; when the resource is absent the
 * defaults stay and Loaded stays false. LoadConfig replaces every table wholesale, so queries see
 * only the latest load. Level and bet queries depend on the sorting LoadConfig applies, and
 * lookups by machine name return the first match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Engine.Config;
using UnityEngine;

namespace Engine
{
	// The static game tables, read from the "Game" resource (XML):
	// <GameConfig ExpPerCredit DefaultMinBet ExpPerDoober MaxDoobers>
	//   <ManagedGameConfig ConfigVersion DailyBonusType ShowDiamondTooltip NPSSurveyReward MachineUIType ... />
	//   <HourlyBonus Minutes Credits CreditsPerLevel />
	//   <Levels><Level LevelNum RequiredExp CreditGrant LowBalanceThreshold0 WinPointsOnCollect DialogType /></Levels>
	//   <Bets><Bet BetAmount Level /></Bets>
	//   <MachineBets><MachineBet Name><Bet BetAmount Level /></MachineBet></MachineBets>
	//   <Progressives><Progressive MachineName MinBet><Jackpot Name StartValue GrowthPerSecond ResetMinutes /></Progressive></Progressives>
	//   <Tournaments><Tournament MachineName TargetScoreScalar Time /></Tournaments>
	//   <WheelRewards><WheelReward RewardType Weight /></WheelRewards>
	//   <WheelRewardPayouts><WheelRewardPayout Level LevelUpSpinReward SmallCreditReward HugeCreditReward ... /></WheelRewardPayouts>
	//   <LuckVariants><Luck Variant Factor /></LuckVariants>
	//   <VIPPoints><VIPPointsConfig Level Points /></VIPPoints>
	// </GameConfig>
	// Every list may be left out; Levels must hold at least one level.
	public class GameConfig
	{
		public const string ResourceName = "Game";

		private static GameConfig instance;

		/// <summary>
		/// Global bets, ordered by BetAmount after a load, so index 0 is the cheapest; both bet
		/// queries rely on that order.
		/// </summary>
		private List<Bet> bets = new List<Bet>();
		private List<ProgressiveConfig> progressiveConfigs = new List<ProgressiveConfig>();
		private List<TournamentConfig> tournamentConfigs = new List<TournamentConfig>();
		/// <summary>
		/// Maps a luck experiment variant to its factor; a repeated Variant in the XML makes
		/// ToDictionary throw during the load.
		/// </summary>
		private Dictionary<int, double> luckFactors = new Dictionary<int, double>();
		private bool defaultMinBet;

		/// <summary>
		/// The numeric defaults match the fallbacks LoadConfig uses; Levels starts empty, so
		/// HighestLevel and CalculateLevelForExp need a successful load first.
		/// </summary>
		public GameConfig()
		{
			Levels = new List<Level>();
			ProgressiveJackpotConfigs = new List<ProgressiveJackpotConfig>();
			WheelRewards = new List<WheelReward>();
			WheelRewardPayouts = new List<WheelRewardPayout>();
			VIPPoints = new List<VIPPointsConfig>();
			ManagedGameConfig = new ManagedGameConfig();
			ExpPerCredit = 1;
			ExpPerDoober = 1;
			MaxDoobers = 10;
			HourlyBonusMinutes = 60;
		}

		#region Singleton

		/// <summary>
		/// The game's config; loaded from the "Game" resource the first time it is asked for.
		/// </summary>
		public static GameConfig Instance
		{
			get
			{
				if (instance == null)
				{
					// The instance is cached before loading, so if LoadConfig throws, later reads
					// return this partly filled object with Loaded still false instead of loading
					// again.
					instance = new GameConfig();
					// The as cast yields null when the resource is missing or is not a text asset;
					// the defaults then stay.
					TextAsset asset = Resources.Load(ResourceName) as TextAsset;
					if (asset != null)
					{
						using (Stream s = new MemoryStream(asset.bytes))
						{
							instance.LoadConfig(s);
						}
					}
				}
				return instance;
			}
		}

		#endregion

		#region Properties

		public bool Loaded { get; private set; }
		public List<Level> Levels { get; private set; }
		public ManagedGameConfig ManagedGameConfig { get; private set; }
		public List<ProgressiveJackpotConfig> ProgressiveJackpotConfigs { get; private set; }
		public IEnumerable<MachineBet> MachineBets { get; private set; }
		public List<WheelReward> WheelRewards { get; private set; }
		public List<WheelRewardPayout> WheelRewardPayouts { get; private set; }
		public List<VIPPointsConfig> VIPPoints { get; private set; }

		/// <summary>Exp granted per credit bet.</summary>
		public double ExpPerCredit { get; private set; }

		public double ExpPerDoober { get; private set; }
		public int MaxDoobers { get; private set; }
		/// <summary>
		/// GetHourlyBonusCredits adds CreditsPerLevel once for each level above the first.
		/// </summary>
		public double HourlyBonusMinutes { get; private set; }
		public double HourlyBonusCredits { get; private set; }
		public double HourlyBonusCreditsPerLevel { get; private set; }

		#endregion

		#region Loading

		/// <summary>
		/// Parses the whole document and replaces every table. The XAttribute casts read invariant
		/// formats: a missing optional attribute gives null and takes the default after ??, a
		/// malformed value throws, and a missing required one such as LevelNum or BetAmount throws
		/// on the non-nullable cast.
		/// </summary>
		public void LoadConfig(Stream stream)
		{
			XElement root = XDocument.Load(stream).Root;

			ExpPerCredit = (double?)root.Attribute("ExpPerCredit") ?? 1;
			ExpPerDoober = (double?)root.Attribute("ExpPerDoober") ?? 1;
			MaxDoobers = (int?)root.Attribute("MaxDoobers") ?? 10;
			defaultMinBet = (bool?)root.Attribute("DefaultMinBet") ?? false;

			// Always replaced: a missing element yields a ManagedGameConfig with default values.
			ManagedGameConfig = ParseManagedGameConfig(root.Element("ManagedGameConfig"));

			XElement hourly = root.Element("HourlyBonus");
			// Each hourly attribute falls back on its own, so an element with only Credits keeps
			// 60 minutes and 0 per level.
			HourlyBonusMinutes = hourly != null ? ((double?)hourly.Attribute("Minutes") ?? 60) : 60;
			HourlyBonusCredits = hourly != null ? ((double?)hourly.Attribute("Credits") ?? 0) : 0;
			HourlyBonusCreditsPerLevel = hourly != null ? ((double?)hourly.Attribute("CreditsPerLevel") ?? 0) : 0;

			// Sorted by LevelNum whatever the document order, because HighestLevel takes the last
			// entry and CalculateLevelForExp walks upward.
			Levels = Children(root, "Levels", "Level").Select(e => new Level
			{
				LevelNum = (int)e.Attribute("LevelNum"),
				RequiredExp = (double?)e.Attribute("RequiredExp") ?? 0,
				CreditGrant = (double?)e.Attribute("CreditGrant") ?? 0,
				LowBalanceThreshold0 = (double?)e.Attribute("LowBalanceThreshold0") ?? 0,
				WinPointsOnCollect = (double?)e.Attribute("WinPointsOnCollect") ?? 0,
				DialogType = (string)e.Attribute("DialogType") ?? string.Empty
			}).OrderBy(l => l.LevelNum).ToList();

			bets = ParseBets(root.Element("Bets"));

			XElement machineBets = root.Element("MachineBets");
			// Unlike the other lists, this stays null rather than empty when the MachineBets
			// element is absent.
			MachineBets = machineBets == null ? null : machineBets.Elements("MachineBet").Select(e => new MachineBet
			{
				Name = (string)e.Attribute("Name"),
				Bets = ParseBets(e)
			}).ToList();

			// Both progressive lists start fresh; each Jackpot inherits the MachineName of its
			// enclosing Progressive.
			progressiveConfigs = new List<ProgressiveConfig>();
			ProgressiveJackpotConfigs = new List<ProgressiveJackpotConfig>();
			foreach (XElement e in root.Elements("Progressives").Elements("Progressive"))
			{
				string machineName = (string)e.Attribute("MachineName");
				progressiveConfigs.Add(new ProgressiveConfig
				{
					MachineName = machineName,
					MinBet = (double?)e.Attribute("MinBet") ?? 0
				});
				foreach (XElement j in e.Elements("Jackpot"))
				{
					ProgressiveJackpotConfigs.Add(new ProgressiveJackpotConfig
					{
						MachineName = machineName,
						JackpotName = (string)j.Attribute("Name"),
						StartValue = (double?)j.Attribute("StartValue") ?? 0,
						GrowthPerSecond = (double?)j.Attribute("GrowthPerSecond") ?? 0,
						ResetMinutes = (double?)j.Attribute("ResetMinutes") ?? 0
					});
				}
			}

			tournamentConfigs = Children(root, "Tournaments", "Tournament").Select(e => new TournamentConfig
			{
				MachineName = (string)e.Attribute("MachineName"),
				TargetScoreScalar = (double?)e.Attribute("TargetScoreScalar") ?? 1,
				Time = (double?)e.Attribute("Time") ?? 0
			}).ToList();

			// Enum.Parse is case-sensitive and throws when RewardType is missing or names no
			// WheelRewardType value; Weight defaults to 1.
			WheelRewards = Children(root, "WheelRewards", "WheelReward").Select(e => new WheelReward
			{
				RewardType = (WheelRewardType)Enum.Parse(typeof(WheelRewardType), (string)e.Attribute("RewardType")),
				Weight = (double?)e.Attribute("Weight") ?? 1
			}).ToList();

			// The index overload of Select passes each element's position, which
			// ParseWheelRewardPayout uses as a fallback level.
			WheelRewardPayouts = Children(root, "WheelRewardPayouts", "WheelRewardPayout").Select(ParseWheelRewardPayout).ToList();

			luckFactors = Children(root, "LuckVariants", "Luck").ToDictionary(
				e => (int)e.Attribute("Variant"),
				e => (double?)e.Attribute("Factor") ?? 0);

			VIPPoints = Children(root, "VIPPoints", "VIPPointsConfig").Select(e => new VIPPointsConfig
			{
				Level = (int?)e.Attribute("Level") ?? 0,
				Points = (double?)e.Attribute("Points") ?? 0
			}).ToList();

			// Quests and achievements are replaced before the level check, so a document without
			// levels still overwrites every table before LoadConfig throws.
			LoadQuestsAndAchievements(root);

			if (Levels.Count == 0)
			{
				throw new InvalidDataException("Game config has no levels");
			}

			Loaded = true;
		}

		/// <summary>
		/// An absent list element gives an empty sequence, which is what lets every optional table
		/// be left out.
		/// </summary>
		private static IEnumerable<XElement> Children(XElement root, string listName, string itemName)
		{
			XElement list = root.Element(listName);
			return list == null ? Enumerable.Empty<XElement>() : list.Elements(itemName);
		}

		/// <summary>
		/// Serves both the global Bets element and each MachineBet; Level defaults to 1.
		/// </summary>
		private static List<Bet> ParseBets(XElement list)
		{
			if (list == null)
			{
				return new List<Bet>();
			}
			return list.Elements("Bet").Select(e => new Bet
			{
				BetAmount = (double)e.Attribute("BetAmount"),
				Level = (int?)e.Attribute("Level") ?? 1
			}).OrderBy(b => b.BetAmount).ToList();
		}

		/// <summary>
		/// Every WheelRewardType value is tried as an attribute name, and only those present become
		/// Payouts entries; a row without Level gets its one-based position, so the third row
		/// defaults to level 3.
		/// </summary>
		private static WheelRewardPayout ParseWheelRewardPayout(XElement e, int index)
		{
			WheelRewardPayout payout = new WheelRewardPayout
			{
				Level = (int?)e.Attribute("Level") ?? index + 1,
				LevelUpSpinReward = (double?)e.Attribute("LevelUpSpinReward") ?? 0
			};
			foreach (WheelRewardType type in Enum.GetValues(typeof(WheelRewardType)))
			{
				double? amount = (double?)e.Attribute(type.ToString());
				if (amount != null)
				{
					payout.Payouts[type] = amount.Value;
				}
			}
			return payout;
		}

		/// <summary>
		/// DailyBonusType keeps the value the new ManagedGameConfig starts with when the attribute
		/// is absent, NPSSurveyReward falls back to -1, and MachineUIType may be null.
		/// </summary>
		private static ManagedGameConfig ParseManagedGameConfig(XElement e)
		{
			ManagedGameConfig config = new ManagedGameConfig();
			if (e == null)
			{
				return config;
			}

			config.ConfigVersion = (int?)e.Attribute("ConfigVersion") ?? 0;
			config.ShowDiamondTooltip = (bool?)e.Attribute("ShowDiamondTooltip") ?? false;
			config.DailyBonusType = (string)e.Attribute("DailyBonusType") ?? config.DailyBonusType;
			config.NPSSurveyReward = (double?)e.Attribute("NPSSurveyReward") ?? -1;
			config.MachineUIType = (string)e.Attribute("MachineUIType");
			config.ManagedUpperBandDailyBumpTime = (int?)e.Attribute("ManagedUpperBandDailyBumpTime") ?? 0;
			config.ManagedUpperBandDailyBump = (double?)e.Attribute("ManagedUpperBandDailyBump") ?? 0;
			config.ManagedGraceDays = (double?)e.Attribute("ManagedGraceDays") ?? 0;
			return config;
		}

		#endregion

		#region Levels

		public Level HighestLevel()
		{
			return Levels[Levels.Count - 1];
		}

		/// <summary>
		/// Takes the last level, checking from the second upward, whose RequiredExp is at most exp;
		/// the first level is the floor. Example: RequiredExp 0, 100, 300 and exp 150 give the
		/// second level and Percent (150 - 100) / 200 = 0.25. At the top level Percent is 1, a zero
		/// gap gives 0, and results are clamped to 0..1.
		/// </summary>
		public LevelWithPercentage CalculateLevelForExp(double exp)
		{
			int index = 0;
			for (int i = 1; i < Levels.Count; i++)
			{
				if (Levels[i].RequiredExp <= exp)
				{
					index = i;
				}
				else
				{
					break;
				}
			}

			Level level = Levels[index];
			float percent = 1f;
			if (index + 1 < Levels.Count)
			{
				double span = Levels[index + 1].RequiredExp - level.RequiredExp;
				percent = span > 0 ? (float)((exp - level.RequiredExp) / span) : 0f;
			}

			return new LevelWithPercentage
			{
				Level = level,
				Percent = Math.Max(0f, Math.Min(1f, percent))
			};
		}

		/// <summary>
		/// Zero or negative exp gives none; otherwise one per ExpPerDoober, rounded up and kept
		/// between 1 and MaxDoobers. Example: exp 25 with ExpPerDoober 10 gives Ceiling(2.5) = 3.
		/// </summary>
		public int NumberOfXpDoobers(int level, double exp)
		{
			if (exp <= 0)
			{
				return 0;
			}

			int doobers = (int)Math.Ceiling(exp / ExpPerDoober);
			return Math.Max(1, Math.Min(MaxDoobers, doobers));
		}

		/// <summary>
		/// Reads the user's resource named after the bundle with "_MachineXP" appended.
		/// </summary>
		public static double GetMachineXP(BundleDescription bundle, User user)
		{
			return user.GetResource(bundle.Name + "_MachineXP").Count;
		}

		/// <summary>
		/// Example: Credits 100 and CreditsPerLevel 10 give 140 at level 5; level 1 and below get
		/// the base only.
		/// </summary>
		public double GetHourlyBonusCredits(int level)
		{
			return HourlyBonusCredits + HourlyBonusCreditsPerLevel * Math.Max(0, level - 1);
		}

		#endregion

		#region Bets

		/// <summary>The bets a player of this level may place, lowest first; never empty while bets are configured.</summary>
		public List<Bet> GetBetsForLevel(int level)
		{
			List<Bet> result = bets.FindAll(b => b.Level <= level);
			// A player below every bet's level still gets the cheapest bet; with no bets
			// configured the list stays empty.
			if (result.Count == 0 && bets.Count > 0)
			{
				result.Add(bets[0]);
			}
			return result;
		}

		/// <summary>The level at which the next higher bet unlocks, or 0 when none is left.</summary>
		public int GetLevelForNextBetIncrease(int level)
		{
			// Takes the smallest bet Level above the player's. Example: bet levels 1, 3 and 5 give
			// 3 at level 2 and 0 at level 5 or above.
			int next = 0;
			foreach (Bet bet in bets)
			{
				if (bet.Level > level && (next == 0 || bet.Level < next))
				{
					next = bet.Level;
				}
			}
			return next;
		}

		public bool DefaultMinBet()
		{
			return defaultMinBet;
		}

		/// <summary>
		/// Luck handed to a spin by the luck experiment's variant: the variant's factor while the player
		/// is below the low-balance threshold of his level, else none.
		/// </summary>
		public double CalculateLuck(User user, int variant)
		{
			double factor;
			// A null user or a variant with no configured factor gets no luck.
			if (user == null || !luckFactors.TryGetValue(variant, out factor))
			{
				return 0;
			}
			// Strictly below: a player exactly at the threshold gets none.
			return user.Credits < user.Level.LowBalanceThreshold0 ? factor : 0;
		}

		#endregion

		#region Progressives and tournaments

		/// <summary>
		/// Names match exactly and case-sensitively; the Get methods return the first entry for a
		/// machine, or null when there is none.
		/// </summary>
		public bool HasProgressiveConfigForMachine(string machineName)
		{
			return progressiveConfigs.Exists(p => p.MachineName == machineName);
		}

		public ProgressiveConfig GetProgressiveConfigForMachine(string machineName)
		{
			return progressiveConfigs.Find(p => p.MachineName == machineName);
		}

		public bool HasTournamentConfigForMachine(string machineName)
		{
			return tournamentConfigs.Exists(t => t.MachineName == machineName);
		}

		public TournamentConfig GetTournamentConfigForMachine(string machineName)
		{
			return tournamentConfigs.Find(t => t.MachineName == machineName);
		}

		#endregion

		#region Quests and achievements

		// <Quests>
		//   <Quest Id="<set>_1" Title Description TrackedResource ResourceTarget AllOrNothing RewardExpSize RewardExp>
		//     <Reward Name Count />
		//   </Quest>
		// </Quests>
		// <Achievements>
		//   <AchievementGroup Group RewardText><Reward Name Count />
		//     <Achievement Id Title Description TrackedResource Target><Reward Name Count /></Achievement>
		//   </AchievementGroup>
		// </Achievements>
		// Quests come in sets of three, "<set>_1".."<set>_3"; achievements are the high-roller trials.

		private Dictionary<string, Quest> quests = new Dictionary<string, Quest>();
		private List<string> questSets = new List<string>();
		private List<Engine.Config.Achievement> achievements = new List<Engine.Config.Achievement>();
		private List<AchievementGroupReward> achievementGroupRewards = new List<AchievementGroupReward>();

		/// <summary>The quest sets, in the order of the config.</summary>
		public List<string> QuestSets
		{
			get { return questSets; }
		}

		/// <summary>The high-roller trials, by group.</summary>
		public List<Engine.Config.Achievement> Achievements
		{
			get { return achievements; }
		}

		public List<AchievementGroupReward> AchievementGroupRewards
		{
			get { return achievementGroupRewards; }
		}

		/// <summary>The quest of that id ("&lt;set&gt;_1".."&lt;set&gt;_3"), or null.</summary>
		public Quest GetQuest(string id)
		{
			Quest quest;
			// The null check matters because Dictionary.TryGetValue throws on a null key.
			return id != null && quests.TryGetValue(id, out quest) ? quest : null;
		}

		public AchievementGroupReward GetAchievementGroupReward(int group)
		{
			return achievementGroupRewards.Find(r => r.Group == group);
		}

		/// <summary>
		/// A group with no trials counts as complete, since TrueForAll is true on an empty list.
		/// </summary>
		public bool IsAchievementGroupComplete(User user, int group)
		{
			return achievements.FindAll(a => a.Group == group).TrueForAll(a => a.IsComplete(user));
		}

		/// <summary>A group is open once every trial of the groups before it is complete.</summary>
		public bool IsAchievementGroupUnlocked(User user, int group)
		{
			// Example: group 3 opens once all trials of groups 1 and 2 are complete; the lowest
			// group has nothing before it and is always open.
			return achievements.FindAll(a => a.Group < group).TrueForAll(a => a.IsComplete(user));
		}

		private void LoadQuestsAndAchievements(XElement root)
		{
			quests = new Dictionary<string, Quest>();
			questSets = new List<string>();
			foreach (XElement e in Children(root, "Quests", "Quest"))
			{
				Quest quest = new Quest
				{
					Id = (string)e.Attribute("Id"),
					Title = (string)e.Attribute("Title") ?? string.Empty,
					Description = (string)e.Attribute("Description") ?? string.Empty,
					TrackedResource = (string)e.Attribute("TrackedResource"),
					ResourceTarget = (double?)e.Attribute("ResourceTarget") ?? 1,
					AllOrNothing = (bool?)e.Attribute("AllOrNothing") ?? false,
					RewardExpSize = (string)e.Attribute("RewardExpSize") ?? "small",
					RewardExp = (double?)e.Attribute("RewardExp") ?? 0,
					Reward = ParseRewards(e)
				};
				// A later quest with the same Id replaces the earlier one; a quest without an Id
				// throws here, as a dictionary key cannot be null.
				quests[quest.Id] = quest;

				// The set is the Id before its last underscore, so "spins_2" belongs to "spins";
				// an Id with no underscore, or one only at the start, is a set by itself.
				int split = quest.Id.LastIndexOf('_');
				string set = split > 0 ? quest.Id.Substring(0, split) : quest.Id;
				if (!questSets.Contains(set))
				{
					questSets.Add(set);
				}
			}

			achievements = new List<Engine.Config.Achievement>();
			achievementGroupRewards = new List<AchievementGroupReward>();
			foreach (XElement g in Children(root, "Achievements", "AchievementGroup"))
			{
				// Without a Group attribute a group is numbered by position, so the third
				// AchievementGroup element becomes group 3; its trials take that number.
				int group = (int?)g.Attribute("Group") ?? achievementGroupRewards.Count + 1;
				achievementGroupRewards.Add(new AchievementGroupReward
				{
					Group = group,
					RewardText = (string)g.Attribute("RewardText") ?? string.Empty,
					Reward = ParseRewards(g)
				});
				foreach (XElement e in g.Elements("Achievement"))
				{
					achievements.Add(new Engine.Config.Achievement
					{
						Id = (string)e.Attribute("Id"),
						Group = group,
						Title = (string)e.Attribute("Title") ?? string.Empty,
						Description = (string)e.Attribute("Description") ?? string.Empty,
						TrackedResource = (string)e.Attribute("TrackedResource"),
						Target = (double?)e.Attribute("Target") ?? 1,
						Reward = ParseRewards(e)
					});
				}
			}
		}

		/// <summary>
		/// A Reward without Name pays credits; without Count it pays 0.
		/// </summary>
		private static List<Resource> ParseRewards(XElement e)
		{
			return e.Elements("Reward").Select(r => new Resource
			{
				Name = (string)r.Attribute("Name") ?? Resource.CreditsType,
				Count = (double?)r.Attribute("Count") ?? 0
			}).ToList();
		}

		#endregion

		/// <summary>One slice kind of the lobby wheel and how often it comes up.</summary>
		public class WheelReward
		{
			public WheelRewardType RewardType { get; set; }
			public double Weight { get; set; }
		}
	}
}
