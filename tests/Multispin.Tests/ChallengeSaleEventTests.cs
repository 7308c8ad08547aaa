/*
 * Scripts the game through challenges, sales, events, incentives and quests, then checks the
 * screens it prints, its log and its save files. Most tests drive a Game with text commands.
 * Between runs they edit the newest save or the config written to the game's data folder, so that
 * the next start sees a changed state. The second class runs in this process, where a test can
 * null a prefab's fields or step a toaster by hand.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Assets.SlotMachineLogic;
using UnityEngine;
using Xunit;

namespace Multispin.Tests
{
	/// <summary>
	/// Each test builds its own Game, which has its own data folder; several tests run it more than
	/// once, and each later run starts from the save the earlier one left.
	/// </summary>
	public class ChallengeSaleEventTests
	{
		/// <summary>
		/// Waits through startup, collects the first dialog's reward and closes the sale dialog
		/// that follows, ending in the lobby.
		/// </summary>
		const string ToLobby = "wait 8\nclick CollectButton\nwait 5\nclick SaleCloseButton\nwait 1\n";
		const string ToMachine = "click ClassicSevens\nwait 5\nclick PlayButton\nwait 3\n";
		const string Spin = "click SpinButton\nwait 4\n";

		[Fact]
		public void ChallengeShowsInTheLobbyMovesWithSpinsAndIsCollected()
		{
			// reels of small wins: a bonus round or a big win would hold the next spin back
			Game game = Game.Rigged("ClassicSevens", Game.SmallWinsReel);
			string screen = game.Play(ToLobby + "click ChallengeButton\nwait 2\nscreen\nclick OkButton\nwait 1\n" + ToMachine
				+ string.Concat(Enumerable.Repeat(Spin + "screen\n", 5)) + "click ChallengeUI\nwait 3\nscreen\nclick OkButton\nwait 2\nclick LobbyButton\nwait 5\nscreen\n");
			// Splitting on "\nscene " leaves the text before the first screen in screens[0], so
			// screens[1] is the challenge dialog, screens[2] to [6] are the five spins, [7] is the
			// collect screen and [8] is the lobby. Each piece loses its "scene " prefix, which is
			// why [8] starts with "LobbyLoader".
			string[] screens = screen.Split("\nscene ");
			Assert.Contains("TimedChallengeDialog(Clone)", screens[1]);
			Assert.Contains("ChallengeText \"Spin 5 times\"", screens[1]);
			Assert.Contains("PrizeText \"1,000 Credits!\"", screens[1]);
			Assert.Contains("TimeLeftText \"", screens[1]);
			Assert.Contains("BarValueText \"0 / 5\"", screens[1]);
			string[] spins = screens.Skip(2).Take(5).ToArray();
			// At least one spin screen must show a toaster with "n / 5" progress, and no screen
			// may show more than one toaster.
			Assert.Contains(spins, s => Regex.Matches(s, "ChallengeToasterView\\(Clone\\)\n +ProgressText \"\\d / 5\"").Count == 1);
			Assert.All(spins, s => Assert.True(Regex.Matches(s, "ChallengeToasterView").Count <= 1, s));
			Assert.Contains("ChallengeProgressPercent \"100%\"", spins[4]);
			Assert.Contains("OKButtonText \"Collect\"", screens[7]);
			Assert.Contains("BarValueText \"5 / 5\"", screens[7]);
			// The prefix ends in a comma because more fields follow the amount in the log line.
			Assert.Contains("event challengeRedeemed {challengeName=Spin5, reward=Credits, amount=1000,", game.Log);
			Assert.StartsWith("LobbyLoader", screens[8]);
			Assert.DoesNotContain("ChallengeButton", screens[8]);
		}

		[Fact]
		public void ExpiredChallengeGivesWayToTheNext()
		{
			Game game = new Game();
			JsonObject config = ShippedConfig();
			// The shipped first challenge is made to have ended yesterday. A clone of it becomes a
			// Win challenge with one goal of 3, so its title "Win {0:N0} times" must read "Win 3
			// times" once it takes the old challenge's place.
			JsonObject expired = config["Challenges"][0].AsObject();
			JsonObject next = (JsonObject)expired.DeepClone();
			expired["End"] = DateTime.Now.AddDays(-1).ToString("s");
			next["Type"] = "Win";
			next["Key"] = "Win3";
			next["Title"] = "Win {0:N0} times";
			next["Goals"] = new JsonArray(3);
			config["Challenges"].AsArray().Add(next);
			File.WriteAllText(Path.Combine(game.DataFolder, "Config.txt"), config.ToJsonString());
			string screen = game.Play(ToLobby + "click ChallengeButton\nwait 2\nscreen\n");
			Assert.Contains("ChallengeText \"Win 3 times\"", screen);
			Assert.DoesNotContain("Spin 5 times", screen);
		}

		[Fact]
		public void SaleShowsWhileItsConditionsHoldAndNotForAPayer()
		{
			Game game = new Game();
			string screen = game.Play("wait 8\nclick CollectButton\nwait 5\nscreen\nclick SaleCloseButton\nwait 1\nclick PurchaseButtonLong\nwait 2\nscreen\nquit\n");
			// The banner's timer, read right after startup, must be between 23:50:00 and 23:59:59.
			Assert.Matches("SaleBanner\\(Clone\\) \\[button\\] <CarouselSale>\n +SaleTimer \"23:5\\d:\\d\\d\"", screen);
			Assert.Contains("SaleDialogB(Clone)", screen);
			Assert.Contains("PercentageDiscount \"50%\"", screen);
			// The payer's package shows 5,000 below; the sale's 50% more gives 7,500.
			Assert.Contains("CreditAmount \"7,500\"", screen);
			Assert.Contains("WasCost \"WAS $6.99\"", screen);
			Assert.Contains("Percentage \"50% FREE\"", screen);
			// The earlier run ended with quit, so this run starts again from the edited save.
			EditSave(game, save => save["Stats"]["PayerStatus"] = true);
			string payer = game.Play("wait 3\nscreen\nclick PurchaseButtonLong\nwait 2\nscreen\n");
			Assert.DoesNotContain("Sale", payer);
			Assert.Contains("Final \"5,000\"", payer);

			// a sale that ends while in a machine takes its button and label away; the machine finds its packages with or without it
			EditSave(game, save =>
			{
				save["Stats"]["PayerStatus"] = false;
				// The sale's timestamp is set one day less 30 seconds ago. If the sale lasts a
				// day, the first machine screen comes about 11 seconds of waits in, while the sale
				// runs, and the 25-second wait then passes its end.
				save["SaleTimestamps"]["WeekendSale"] = DateTime.UtcNow.AddDays(-1).AddSeconds(30).ToString("o");
			});
			string[] machine = BonusGameTests.Screens(game.Play("wait 3\n" + ToMachine + "screen\nwait 25\nscreen\nclick LobbyButton\nwait 4\nclick ClassicSevens\nwait 5\n"));
			// The \1 backreference repeats the button's indent, so the text line must be indented
			// deeper, under the button; " ?" allows either "50%" or "50 %".
			Assert.Matches("\n( +)SaleHUDButton \\[button\\]\n\\1 +SaleHUDButtonText \"50 ?%\"", machine[0]);
			Assert.DoesNotContain("SaleHUD", machine[1]);
			Assert.DoesNotContain("Cannot find enough valid purchase packages", game.Log);
		}

		[Fact]
		public void EventShowsItsDialogAndBumpsTheHourlyBonus()
		{
			Game game = new Game();
			string image = Path.Combine(game.DataFolder, "DoubleBonus.png");
			File.WriteAllBytes(image, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 4, 0, 0, 0, 2 });
			JsonObject config = ShippedConfig();
			// The event's image address points at the local file as a file URI.
			config["Events"][0]["ImageURL"] = new Uri(image).AbsoluteUri;
			File.WriteAllText(Path.Combine(game.DataFolder, "Config.txt"), config.ToJsonString());
			string screen = game.Play("wait 8\nclick CollectButton\nwait 3\nscreen\nclick OkButton\nwait 2\nclick SaleCloseButton\nwait 1\nclick DailyBonusButton\nwait 7\nscreen\n");
			// Everything before the last lobby screen belongs to the event dialog. The part from
			// that screen on is the lobby after the daily bonus is collected.
			int collected = screen.LastIndexOf("scene LobbyLoader");
			Assert.Contains("GameEventDialog(Clone)", screen.Substring(0, collected));
			Assert.Contains("TitleText \"Double Bonus!\"", screen.Substring(0, collected));
			Assert.Contains("TimeLeftText \"Ends in ", screen.Substring(0, collected));
			Assert.Contains("DailyBonusEventIcon <BonusDoubleBumpBadge>", screen.Substring(collected));
			Assert.Matches("DailyBonusText \"29:\\d\\d\"", screen.Substring(collected));
			Assert.Contains("event collectDailyBonus {playerLevel=1, credits=200,", game.Log);
		}

		[Fact]
		public void PlayerBackAfterDaysGetsTheRetentionReward()
		{
			Game game = new Game();
			game.Play("wait 3\nquit\n");
			// Retention incentives are moved two days earlier, so they are due when the next run
			// starts.
			EditSave(game, save => ShiftIncentives(save, "Retention", TimeSpan.FromDays(2)));
			string screen = game.Play("wait 3\nscreen\n");
			Assert.Contains("CreditText \"3,000\"", screen);
		}

		[Fact]
		public void NoonAndLinkRewardsAreCollectedOnce()
		{
			Game game = new Game();
			game.Settings["MULTISPIN_APP_LINK"] = "Multispin://linkid/Spring";
			string first = game.Play("wait 3\nscreen\nquit\n");
			Assert.Contains("CreditText \"3,000\"", first);
			// The first run already shows 3,000 with the link. Moving Noon a day earlier raises
			// the next start to 5,000. A third start stays at 5,000, so neither reward is paid
			// twice.
			EditSave(game, save => ShiftIncentives(save, "Noon", TimeSpan.FromDays(1)));
			string second = game.Play("wait 3\nscreen\nquit\n");
			Assert.Contains("CreditText \"5,000\"", second);
			string third = game.Play("wait 3\nscreen\n");
			Assert.Contains("CreditText \"5,000\"", third);
		}

		[Fact]
		public void QuestProgressShowsInTheQuestsAndACompletedQuestPaysOnce()
		{
			Game game = new Game();
			string screen = game.Play(ToLobby + "click DailyBonusButton\nwait 2\nscreen\nclick CollectButton\nwait 7\nscreen\n" + ToMachine
				+ "click OkButton\nwait 1\n" + string.Concat(Enumerable.Repeat(Spin, 3)) + "click QuestButton\nwait 2\nscreen\nquit\n");
			string[] screens = screen.Split("\nscene ");
			// Splitting on the event prefix and skipping the first piece leaves one piece per
			// logged collection, so Single requires exactly one.
			Assert.Single(game.Log.Split("event questCollected {quest=DailyBonus_1,").Skip(1));
			Assert.Contains("QuestCompleteDialog(Clone)", screens[1]);
			Assert.Contains("QuestTitleText \"Daily Treat\"", screens[1]);
			Assert.Contains("RewardText \"+500 Credits +50 XP\"", screens[1]);
			Assert.Contains("CreditText \"3,200\"", screens[2]);
			// a spin that lands a bonus or a big win holds the next one back
			Assert.Matches("Title \"Warming Up\"\n.*\n +ProgressBarText \"[1-3]/10\"", screens[3]);
			Assert.Contains("Title \"Regular\"", screens[3]);
			// A new run from the save; a second completion dialog here would mean the quest paid
			// again.
			string again = game.Play("wait 8\nscreen\n");
			Assert.DoesNotContain("QuestCompleteDialog", again);
		}

		static JsonObject ShippedConfig()
		{
			// Reads the Config.txt copied beside the test binaries and sets FileVersion to 100 on
			// every copy these tests write.
			JsonObject config = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config.txt"))).AsObject();
			config["FileVersion"] = 100;
			return config;
		}

		/// <summary>Edits the newest save of the player, the one the next start loads.</summary>
		static void EditSave(Game game, Action<JsonObject> edit)
		{
			// The save with the latest write time is the one the next start loads.
			string newest = Directory.GetFiles(game.DataFolder, "User*.dat").OrderBy(File.GetLastWriteTimeUtc).Last();
			JsonObject save = JsonNode.Parse(File.ReadAllText(newest)).AsObject();
			edit(save);
			File.WriteAllText(newest, save.ToJsonString());
		}

		/// <summary>Moves the pending incentives of one kind earlier, as if that much time had passed.</summary>
		static void ShiftIncentives(JsonObject save, string type, TimeSpan passed)
		{
			foreach (JsonNode incentive in save["PendingIncentives"].AsArray().Where(i => (string)i["Type"] == type))
			{
				// Each FireDate is read as a DateTime, turned to UTC, moved earlier by the given
				// time and written back in round-trip "o" form.
				incentive["FireDate"] = ((DateTime)incentive["FireDate"]).ToUniversalTime().Subtract(passed).ToString("o");
			}
		}
	}

	/// <summary>The machine UI and the toasts, held in this process so that a test can leave out the parts a prefab may lack.</summary>
	[Collection(InProcess.Collection)]
	public class ChallengeInProcessTests
	{
		[Fact]
		public void MachineUIWithoutSaleButtonGlowOrJackpotsStartsAndShowsTheChallengeProgress()
		{
			using (InProcess game = new InProcess())
			{
				game.Play("wait 3\n");
				GameObject prefab = Resources.Load("MachineUI/DefaultMachineSpecificUI") as GameObject;
				BaseMachineSpecificUI ui = (UnityEngine.Object.Instantiate(prefab) as GameObject).GetComponent<BaseMachineSpecificUI>();
				// These fields are cleared before any frame runs, so the UI's startup and
				// InitProgressives must work without them.
				ui.SaleHUDButton = null;
				ui.ChallengeProgressGlow = null;
				ui.ProgressiveUI = null;
				game.Play("wait 1\n");
				Assert.Equal("0%", ui.ChallengeProgressPercent.text);

				ui.InitProgressives("ClassicSevens");
				ui.ChallengeProgress = 2.5;
				Assert.Equal("50%", ui.ChallengeProgressPercent.text);
			}
		}

		[Fact]
		public void ToastQueuedWhileTheLastSlidesOutShowsNext()
		{
			using (InProcess game = new InProcess())
			{
				game.Play("wait 3\n");
				UILogic ui = UnityEngine.Object.FindObjectOfType(typeof(UILogic)) as UILogic;
				// The manager is not a component, so its Update is called by hand. The first toast
				// has zero duration, and after a second that update starts it leaving. The second
				// toast is queued during that time, and a second later it must be the only one
				// shown.
				ToasterManager toaster = new ToasterManager(ui.ToasterPrefab);
				toaster.Queue(new ToasterConfig { Title = "First", Duration = TimeSpan.Zero });
				game.Play("wait 1\n");
				toaster.Update();
				toaster.Queue(new ToasterConfig { Title = "Second", Duration = TimeSpan.FromMinutes(1) });
				string screen = game.Play("wait 1\nscreen\n");
				Assert.Contains("TitleText \"Second\"", screen);
				Assert.DoesNotContain("TitleText \"First\"", screen);
			}
		}
	}
}
