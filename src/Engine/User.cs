using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Engine
{
	/// <summary>
	/// The persisted player: wallet, experience and level, bet, resources, flags and dates, settings,
	/// hourly bonus and jackpot counters. Saved as JSON; members marked JsonIgnore are not saved.
	/// </summary>
	public class User
	{
		/// <summary>
		/// Count of points that DrainWinPoints runs down and GrantWinPoints adds to.
		/// </summary>
		public const string WinPointsResource = "WinPoints";
		/// <summary>
		/// Resource counts used as multipliers through GetMultiplier; a missing or non-positive
		/// count counts as 1.
		/// </summary>
		public const string DailyBonusTimeMultiplierResource = "DailyBonusTimeMultiplier";
		public const string DailyBonusCreditMultiplierResource = "DailyBonusCreditMultiplier";

		private double credits;
		private double exp;

		public event Action<double, double> OnCreditsChanged;
		public event Action<double> OnExpChanged;

		/// <summary>
		/// Every collection starts non-null. LastCollection at MinValue makes the first hourly
		/// bonus due at once.
		/// </summary>
		public User()
		{
			Resources = new Dictionary<string, Resource>();
			Flags = new List<string>();
			Dates = new Dictionary<string, DateTime>();
			SaleTimestamps = new Dictionary<string, DateTime>();
			PendingGiftSends = new Dictionary<string, DateTime>();
			ViewedHelpMachines = new List<string>();
			JackpotResets = new Dictionary<string, DateTime>();
			FBFriends = new Dictionary<string, FBFriend>();
			PendingIncentives = new List<Incentive>();
			Stats = new Stats();
			BuffManager = new BuffManager();
			DoubleOrNothingData = new DoubleOrNothingData();
			CurrentLobby = 1;
			LastCollection = DateTime.MinValue;
		}

		#region Identity and saving

		public string UserID { get; set; }
		public string LegacyUserId { get; set; }
		public string CurrentVersion { get; set; }
		public bool IsFBUser { get; set; }
		public int ResultMode { get; set; }

		/// <summary>Which of the rotating save files (0..2) the next save goes to.</summary>
		public int SaveCycle { get; set; }

		/// <summary>
		/// For a loaded player. Collections come first because JSON can restore a collection as
		/// null.
		/// </summary>
		public void EnsureSetup(string deviceId)
		{
			EnsureCollections();

			if (string.IsNullOrEmpty(UserID))
			{
				UserID = !string.IsNullOrEmpty(deviceId) ? deviceId : Guid.NewGuid().ToString();
			}
			// Without this, CheckLevelUp would grant the credits of every level up to the current
			// one again.
			if (HighestGrantedLevel < 1)
			{
				HighestGrantedLevel = Level.LevelNum;
			}
			// With no bets for the level, BetAmount stays as it is.
			if (BetAmount <= 0)
			{
				List<Bet> bets = GameConfig.Instance.GetBetsForLevel(Level.LevelNum);
				if (bets.Count > 0)
				{
					BetAmount = bets[0].BetAmount;
				}
			}
		}

		public void SetupNewUser(bool isNewInstall)
		{
			EnsureCollections();

			// Exp is reset before Level is read, since Level is derived from Exp.
			Exp = 0;
			HighestGrantedLevel = Level.LevelNum;
			List<Bet> bets = GameConfig.Instance.GetBetsForLevel(HighestGrantedLevel);
			if (bets.Count > 0)
			{
				BetAmount = bets[0].BetAmount;
			}
			CurrentLobby = 1;
			LastCollection = DateTime.MinValue;
		}

		public void PrepForSave()
		{
			EnsureCollections();
			// Only save files 0 to 2 exist, so any other value starts the rotation over.
			if (SaveCycle < 0 || SaveCycle > 2)
			{
				SaveCycle = 0;
			}
		}

		/// <summary>A detached copy holding only what is saved.</summary>
		public object ToSerializableCopy()
		{
			PrepForSave();
			// The JSON round trip drops the JsonIgnore members. The copy's ignored members come
			// from its constructor, and its events have no subscribers.
			return JsonConvert.DeserializeObject<User>(JsonConvert.SerializeObject(this));
		}

		private void EnsureCollections()
		{
			if (Resources == null) Resources = new Dictionary<string, Resource>();
			if (Flags == null) Flags = new List<string>();
			if (Dates == null) Dates = new Dictionary<string, DateTime>();
			if (SaleTimestamps == null) SaleTimestamps = new Dictionary<string, DateTime>();
			if (PendingGiftSends == null) PendingGiftSends = new Dictionary<string, DateTime>();
			if (ViewedHelpMachines == null) ViewedHelpMachines = new List<string>();
			if (JackpotResets == null) JackpotResets = new Dictionary<string, DateTime>();
			if (FBFriends == null) FBFriends = new Dictionary<string, FBFriend>();
			if (PendingIncentives == null) PendingIncentives = new List<Incentive>();
			if (Stats == null) Stats = new Stats();
			if (BuffManager == null) BuffManager = new BuffManager();
			if (DoubleOrNothingData == null) DoubleOrNothingData = new DoubleOrNothingData();
		}

		#endregion

		#region Credits, experience and bet

		public double Credits
		{
			get { return credits; }
			set
			{
				double old = credits;
				credits = value;
				// Listeners hear only real changes, with the old and the new value. Setting the
				// same value raises nothing.
				if (old != value && OnCreditsChanged != null)
				{
					OnCreditsChanged(old, value);
				}
			}
		}

		public double Exp
		{
			get { return exp; }
			set
			{
				double old = exp;
				exp = value;
				if (old != value && OnExpChanged != null)
				{
					OnExpChanged(value);
				}
			}
		}

		[JsonIgnore]
		public Level Level
		{
			// Recomputed from Exp on every read and never stored.
			get { return GameConfig.Instance.CalculateLevelForExp(Exp).Level; }
		}

		/// <summary>The highest level whose credit grant the player has had.</summary>
		public int HighestGrantedLevel { get; set; }

		/// <summary>
		/// Whether the player has reached a level beyond the highest granted one; grants the credits of each
		/// new level unless silent (the credits came with the experience).
		/// </summary>
		public bool CheckLevelUp(bool silent = false)
		{
			int levelNum = Level.LevelNum;
			if (levelNum <= HighestGrantedLevel)
			{
				return false;
			}

			// Every level skipped since the last grant pays. With HighestGrantedLevel 3 and level
			// 6, levels 4, 5 and 6 each grant their CreditGrant.
			if (!silent)
			{
				foreach (Level level in GameConfig.Instance.Levels)
				{
					if (level.LevelNum > HighestGrantedLevel && level.LevelNum <= levelNum)
					{
						Credits += level.CreditGrant;
					}
				}
			}

			// Set even when silent, so the skipped levels' credits are never granted later.
			HighestGrantedLevel = levelNum;
			return true;
		}

		public double GetExpRewardForSpin(double bet, double expMultiplier)
		{
			// A bet of 100 with ExpPerCredit 0.5 and a multiplier of 2 gives 100 experience.
			return bet * GameConfig.Instance.ExpPerCredit * expMultiplier;
		}

		public double BetAmount { get; set; }

		/// <summary>What one spin costs in bets: a spin of BetAmount costs BetAmount * BetMultiplier.</summary>
		[JsonIgnore]
		public double BetMultiplier
		{
			get { return 1; }
		}

		#endregion

		#region Resources

		public Dictionary<string, Resource> Resources { get; set; }

		/// <summary>The live resource of this name, created at 0 when the player has none.</summary>
		public Resource GetResource(string name)
		{
			Resource resource;
			if (!Resources.TryGetValue(name, out resource))
			{
				resource = new Resource { Name = name, Count = 0 };
				Resources[name] = resource;
			}
			return resource;
		}

		public void SetResource(string name, double value)
		{
			// Credits live in the Credits property, not in Resources, so OnCreditsChanged fires.
			if (name == Resource.CreditsType)
			{
				Credits = value;
			}
			else
			{
				GetResource(name).Count = value;
			}
		}

		public void UpdateResource(Resource delta)
		{
			// Deltas with no name are ignored. A negative Count subtracts.
			if (delta == null || string.IsNullOrEmpty(delta.Name))
			{
				return;
			}

			if (delta.Name == Resource.CreditsType)
			{
				Credits += delta.Count;
			}
			else
			{
				GetResource(delta.Name).Count += delta.Count;
			}
		}

		public void UpdateResources(List<Resource> deltas)
		{
			if (deltas == null)
			{
				return;
			}
			foreach (Resource delta in deltas)
			{
				UpdateResource(delta);
			}
		}

		/// <summary>Win points pay for credits won in bonus games; they run down by the credits paid.</summary>
		public void DrainWinPoints(List<Resource> paid)
		{
			Resource winPoints = GetResource(WinPointsResource);
			// Never below 0: 500 points with 800 credits paid leaves 0.
			winPoints.Count = Math.Max(0, winPoints.Count - paid.SumResource(Resource.CreditsType));
		}

		public void GrantWinPoints(double amount)
		{
			GetResource(WinPointsResource).Count += amount;
		}

		#endregion

		#region Flags and dates

		public List<string> Flags { get; set; }

		public bool HasFlag(string flag)
		{
			return Flags.Contains(flag);
		}

		public void SetFlag(string flag)
		{
			// Flags hold no duplicates, so UnsetFlag's single Remove clears the flag.
			if (!Flags.Contains(flag))
			{
				Flags.Add(flag);
			}
		}

		public void UnsetFlag(string flag)
		{
			Flags.Remove(flag);
		}

		public Dictionary<string, DateTime> Dates { get; set; }

		public DateTime? GetDate(string key)
		{
			DateTime date;
			if (Dates.TryGetValue(key, out date))
			{
				return date;
			}
			// Null when the date was never set.
			return null;
		}

		public void SetDate(string key, DateTime date)
		{
			Dates[key] = date;
		}

		public Dictionary<string, DateTime> SaleTimestamps { get; set; }

		/// <summary>Friends a gift was sent to, by friend id.</summary>
		public Dictionary<string, DateTime> PendingGiftSends { get; set; }

		#endregion

		#region Settings and lobby

		public bool MuteMusic { get; set; }
		public bool MuteSound { get; set; }
		public bool QuickAutoSpin { get; set; }
		public bool TournamentsDisabled { get; set; }

		/// <summary>1 for the casino lobby, -1 for the VIP lounge.</summary>
		public int CurrentLobby { get; set; }

		public bool LobbyPositionSaved { get; set; }
		public double LastLobbyPosition { get; set; }

		public List<string> ViewedHelpMachines { get; set; }

		public bool HasViewedHelpForMachine(string machineName)
		{
			return ViewedHelpMachines.Contains(machineName);
		}

		public void SetViewedHelpForMachine(string machineName)
		{
			if (!ViewedHelpMachines.Contains(machineName))
			{
				ViewedHelpMachines.Add(machineName);
			}
		}

		#endregion

		#region Hourly bonus

		/// <summary>Local time of the last hourly bonus collection.</summary>
		public DateTime LastCollection { get; set; }

		/// <summary>Minutes between two collections, with the running event's cooldown multiplier.</summary>
		[JsonIgnore]
		public double DailyBonusMinuteDuration
		{
			// A base of 60 minutes with a multiplier of 0.5 gives 30 minutes between collections.
			get { return GameConfig.Instance.HourlyBonusMinutes * GetMultiplier(DailyBonusTimeMultiplierResource); }
		}

		/// <summary>Credits the running event adds to the next collection.</summary>
		[JsonIgnore]
		public double DailyBonusCreditBuff
		{
			get
			{
				double baseCredits = GameConfig.Instance.GetHourlyBonusCredits(Level.LevelNum);
				// A base of 1000 with a multiplier of 1.5 adds 500. A multiplier at or below 1
				// adds nothing.
				return Math.Max(0, Math.Round(baseCredits * (GetMultiplier(DailyBonusCreditMultiplierResource) - 1)));
			}
		}

		/// <summary>Grants the hourly bonus when it is due: the credits with the buff, or null when not due.</summary>
		public Resource CollectBonus()
		{
			// Local time, matching how LastCollection is stored.
			DateTime now = DateTime.Now;
			if (now - LastCollection < TimeSpan.FromMinutes(DailyBonusMinuteDuration))
			{
				return null;
			}

			double amount = GameConfig.Instance.GetHourlyBonusCredits(Level.LevelNum) + DailyBonusCreditBuff;
			Credits += amount;
			LastCollection = now;
			return new Resource { Name = Resource.CreditsType, Count = amount };
		}

		private double GetMultiplier(string resourceName)
		{
			Resource multiplier;
			if (Resources.TryGetValue(resourceName, out multiplier) && multiplier.Count > 0)
			{
				return multiplier.Count;
			}
			return 1;
		}

		#endregion

		#region Jackpots

		public class ResetEntry
		{
			public string MachineName { get; set; }
			public string JackpotName { get; set; }
			public double JackpotValue { get; set; }
		}

		/// <summary>UTC time each progressive jackpot last started growing, by "machine/jackpot".</summary>
		public Dictionary<string, DateTime> JackpotResets { get; set; }

		/// <summary>The jackpot's value now, or secondsAhead seconds from now; 0 when the machine has no such jackpot.</summary>
		public double GetJackpot(string machineName, string jackpotName, int secondsAhead)
		{
			ProgressiveJackpotConfig config = FindJackpot(machineName, jackpotName);
			if (config == null)
			{
				return 0;
			}

			string key = JackpotKey(machineName, jackpotName);
			DateTime start;
			// The first look at a jackpot starts its counter now, and that start is saved.
			if (!JackpotResets.TryGetValue(key, out start))
			{
				start = DateTime.UtcNow;
				JackpotResets[key] = start;
			}

			// A start later than now counts as 0 seconds. With StartValue 1000, growth 0.25 per
			// second and 90 seconds, the value is floor(1022.5) = 1022.
			double seconds = Math.Max(0, (DateTime.UtcNow - start).TotalSeconds) + secondsAhead;
			return JackpotValue(config, seconds);
		}

		public void IncrementJackpotSessions(string machineName)
		{
			GetResource("JackpotSessions_" + machineName).Count++;
		}

		public void ResetJackpot(string machineName, string jackpotName)
		{
			JackpotResets[JackpotKey(machineName, jackpotName)] = DateTime.UtcNow;
		}

		/// <summary>
		/// Starts the counters of jackpots not yet running and resets those that ran their full time
		/// (won elsewhere), returning what each reset one was worth.
		/// </summary>
		public List<ResetEntry> InitJackpotCounters()
		{
			List<ResetEntry> resets = new List<ResetEntry>();
			DateTime now = DateTime.UtcNow;

			foreach (ProgressiveJackpotConfig config in GameConfig.Instance.ProgressiveJackpotConfigs)
			{
				string key = JackpotKey(config.MachineName, config.JackpotName);
				DateTime start;
				if (!JackpotResets.TryGetValue(key, out start))
				{
					JackpotResets[key] = now;
					continue;
				}

				// A ResetMinutes of 0 never resets.
				if (config.ResetMinutes > 0 && (now - start).TotalMinutes >= config.ResetMinutes)
				{
					resets.Add(new ResetEntry
					{
						MachineName = config.MachineName,
						JackpotName = config.JackpotName,
						JackpotValue = JackpotValue(config, config.ResetMinutes * 60)
					});
					// The new run starts now, not at start plus ResetMinutes.
					JackpotResets[key] = now;
				}
			}

			return resets;
		}

		private static ProgressiveJackpotConfig FindJackpot(string machineName, string jackpotName)
		{
			return GameConfig.Instance.ProgressiveJackpotConfigs.Find(j => j.MachineName == machineName && j.JackpotName == jackpotName);
		}

		private static double JackpotValue(ProgressiveJackpotConfig config, double seconds)
		{
			return Math.Floor(config.StartValue + config.GrowthPerSecond * seconds);
		}

		private static string JackpotKey(string machineName, string jackpotName)
		{
			return machineName + "/" + jackpotName;
		}

		#endregion

		#region Tournaments

		private TournamentCollection tournamentCollection;

		/// <summary>The player's tournaments, by bracket name.</summary>
		public TournamentCollection TournamentCollection
		{
			get
			{
				// Never returns null, and repairs a null Tournaments after load.
				if (tournamentCollection == null)
				{
					tournamentCollection = new TournamentCollection();
				}
				if (tournamentCollection.Tournaments == null)
				{
					tournamentCollection.Tournaments = new Dictionary<string, Tournament>();
				}
				return tournamentCollection;
			}
			set { tournamentCollection = value; }
		}

		public Tournament GetTournamentForMachine(string machineName)
		{
			Tournament tournament;
			// A null name would make TryGetValue throw, so it is treated as no tournament.
			if (machineName == null || !TournamentCollection.Tournaments.TryGetValue(machineName, out tournament))
			{
				return null;
			}
			return tournament;
		}

		public void SetTournamentForMachine(string machineName, Tournament tournament)
		{
			TournamentCollection.Tournaments[machineName] = tournament;
		}

		public bool HasTournamentForMachine(string machineName)
		{
			return GetTournamentForMachine(machineName) != null;
		}

		public void ClearTournamentForMachine(string machineName)
		{
			if (machineName != null)
			{
				TournamentCollection.Tournaments.Remove(machineName);
			}
		}

		public bool HasTournamentStarted(string machineName)
		{
			Tournament tournament = GetTournamentForMachine(machineName);
			return tournament != null && tournament.HasStarted(DateTime.UtcNow);
		}

		/// <summary>Whether the tournament ended long enough ago to be settled without its machine.</summary>
		public bool HasTournamentExpired(string machineName)
		{
			Tournament tournament = GetTournamentForMachine(machineName);
			return tournament != null && tournament.HasExpired(DateTime.UtcNow);
		}

		/// <summary>Replays the opponents up to now and ranks them.</summary>
		public void StepTournament(string machineName)
		{
			Tournament tournament = GetTournamentForMachine(machineName);
			if (tournament != null)
			{
				tournament.Step(DateTime.UtcNow);
			}
		}

		/// <summary>Adds a spin to the running tournament of that name: its bet, and its winnings to the score.</summary>
		public void RecordTournamentSpin(string machineName, double bet, double winnings)
		{
			Tournament tournament = GetTournamentForMachine(machineName);
			if (tournament != null)
			{
				tournament.RecordSpin(DateTime.UtcNow, bet, winnings);
			}
		}

		/// <summary>0-based place of the player as of the last step; -1 without a tournament.</summary>
		public int GetPlaceInTournament(string machineName)
		{
			Tournament tournament = GetTournamentForMachine(machineName);
			return tournament == null ? -1 : tournament.GetPlace();
		}

		/// <summary>Pays the prize of the player's place, once per tournament; what was paid now.</summary>
		public double GrantTournamentReward(string machineName)
		{
			Tournament tournament = GetTournamentForMachine(machineName);
			// Pays only if the player won at least one spin.
			if (tournament == null || tournament.RewardGranted || !tournament.HasWonOneSpin)
			{
				return 0;
			}

			// Marked before paying, so any later call returns 0. The reward pool is fixed before
			// the place's reward is read.
			tournament.RewardGranted = true;
			tournament.CurrentRewardPool = tournament.GetFinalRewardPool();
			double reward = tournament.GetReward(tournament.GetPlace());
			if (reward > 0)
			{
				Credits += reward;
			}
			return reward;
		}

		/// <summary>Counts the player's run of that tournament as played.</summary>
		public void CompleteTurn(string machineName)
		{
			Tournament tournament = GetTournamentForMachine(machineName);
			// TournamentsPlayed counts each tournament only once.
			if (tournament == null || tournament.TurnCompleted)
			{
				return;
			}
			tournament.TurnCompleted = true;
			TournamentCollection.TournamentsPlayed++;
		}

		/// <summary>Brings the tournaments whose time is up to their final standings; their names.</summary>
		public List<string> UpdateTournaments()
		{
			List<string> finished = new List<string>();
			DateTime now = DateTime.UtcNow;
			foreach (KeyValuePair<string, Tournament> entry in TournamentCollection.Tournaments)
			{
				if (entry.Value != null && entry.Value.IsFinished(now))
				{
					// Stepping changes the tournament, not the dictionary, so the enumeration
					// stays valid.
					entry.Value.Step(now);
					finished.Add(entry.Key);
				}
			}
			return finished;
		}

		#endregion

		#region Other

		public Stats Stats { get; set; }

		/// <summary>
		/// Not saved; each load gets the constructor's fresh manager.
		/// </summary>
		[JsonIgnore]
		public BuffManager BuffManager { get; set; }

		/// <summary>The bundle config in use, set when it is loaded.</summary>
		[JsonIgnore]
		public BundleConfig LastBundleConfig { get; set; }

		public Dictionary<string, FBFriend> FBFriends { get; set; }

		/// <summary>Local notifications scheduled and not yet collected (see IncentiveManager).</summary>
		public List<Incentive> PendingIncentives { get; set; }

		public DoubleOrNothingData DoubleOrNothingData { get; set; }

		/// <summary>Counts a double-or-nothing game's net credits toward the machine's running tournament.</summary>
		public void RecordDoubleOrNothing(string machine, double net)
		{
			// DoubleOrNothingData can be null after load.
			EnsureCollections();
			DoubleOrNothingData.RecordTournamentNet(machine, net);

			Tournament tournament = GetTournamentForMachine(machine);
			// Counted only between the tournament's start and its finish. Net may be negative, but
			// the score never drops below 0.
			if (tournament != null && tournament.HasStarted(DateTime.UtcNow) && !tournament.IsFinished(DateTime.UtcNow))
			{
				tournament.UserCurrentScore = Math.Max(0, tournament.UserCurrentScore + net);
			}
		}

		#endregion
	}
}
