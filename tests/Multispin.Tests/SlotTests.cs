/*
 * Drives the game with a text script of wait, click, hold and screen commands, and checks the slot
 * machine scene on the screens it prints. Each test builds a script and passes it to Play. Screens
 * splits the output into one string per printed scene, and Number and Reels read values from those
 * strings. Game.Rigged runs a machine with a given reel definition, so the credit and win
 * arithmetic can be checked. SavedPlayer quits a first start and rewrites its saves before the
 * next Play. The last test reads a machine's XML config directly instead of playing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Engine;
using Xunit;

namespace Multispin.Tests
{
	public class SlotTests
	{
		// From the lobby into ClassicSevens on a first visit: its help, then the timed challenge's intro.
		const string ToMachine = "wait 3\nclick ClassicSevens\nwait 2\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\n";

		// One spin from the idle machine: a screen while the reels spin, one after they stopped and paid.
		const string Spin = "click SpinButton\nwait 1\nscreen\nwait 5\nscreen\n";

		/// <summary>
		/// The reels show a symbol sprite ending in _spin only while they turn, so tests use its
		/// absence to tell that the reels have stopped.
		/// </summary>
		const string SpinningReel = "<symbol_\\w+_spin>";

		[Fact]
		public void MachineOpensWithItsHelpAndBetsStayWithinTheLevelsBets()
		{
			// screens[0] is taken before PlayButton, while the help still covers a loading panel;
			// screens[1] comes after the intro closed. Then come four adds, four subtracts and one
			// max, each followed by a screen.
			string[] screens = Screens(new Game().Play("wait 3\nclick ClassicSevens\nwait 2\nscreen\nclick PlayButton\nwait 1\nclick OkButton\nwait 6\nscreen\n"
				+ "click BetAddButton\nscreen\nclick BetAddButton\nscreen\nclick BetAddButton\nscreen\nclick BetAddButton\nscreen\n"
				+ "click BetSubtractButton\nscreen\nclick BetSubtractButton\nscreen\nclick BetSubtractButton\nscreen\nclick BetSubtractButton\nscreen\n"
				+ "click BetMaxButton\nscreen\n"));
			Assert.StartsWith("scene Slot", screens[0]);
			Assert.Contains("LoadingPanel(Clone)", screens[0]);
			Assert.Contains("TitleText \"ClassicSevens\"", screens[0]);
			Assert.Contains("PlayButton [button]", screens[0]);
			Assert.DoesNotContain("LoadingPanel(Clone)", screens[1]);
			Assert.Contains("SpinButton [button]", screens[1]);
			Assert.Contains("CreditDisplay \"2,000\"", screens[1]);
			Assert.Contains("WinDisplay \"0\"", screens[1]);
			Assert.Contains("LevelBar <ui_exp_bar>", screens[1]);
			Assert.Equal(3, Regex.Matches(screens[1], "Reel\\(Clone\\)").Count);
			Assert.Matches("SymbolImage <symbol_\\w+>", screens[1]);
			// Skip(1) leaves ten screens. Starting from 10, the adds give 20, 30, 50 and stay at
			// 50, the top bet of the level. The subtracts give 30, 20, 10 and stay at 10, and max
			// jumps to 50.
			string[] bets = screens.Skip(1).Select(s => Regex.Match(s, "BetDisplay \"([0-9,]+)\"").Groups[1].Value).ToArray();
			Assert.Equal(new[] { "10", "20", "30", "50", "50", "30", "20", "10", "10", "50" }, bets);
		}

		[Fact]
		public void SpinsTakeTheBetAndPayTheirWinsIntoTheCredits()
		{
			// Four full spins give two screens each, and the fifth spin gives one while it spins:
			// 9 screens, with screens[8] serving as the "next" screen for the fourth spin.
			string[] screens = Screens(Game.Rigged("ClassicSevens", Game.SmallWinsReel).Play(ToMachine + Spin + Spin + Spin + Spin + "click SpinButton\nwait 1\nscreen\n"));
			Assert.Equal(9, screens.Length);
			// The first spin has already taken the bet: 2000 - 10.
			Assert.Equal(1990, Number(screens[0], "CreditDisplay"));
			for (int i = 0; i < 4; i++)
			{
				string spinning = screens[2 * i];
				string stopped = screens[2 * i + 1];
				Assert.Matches(SpinningReel, spinning);
				Assert.DoesNotMatch(SpinningReel, stopped);
				// LevelDisplay grows by 10, the bet, on each spin, so it reads 10, 20, 30, 40.
				Assert.Equal(10 * (i + 1), Number(stopped, "LevelDisplay"));
				Assert.Contains(Number(stopped, "WinDisplay"), new[] { 0, 10, 50 });
				// Each spin's credits carry over to the next spin's spinning screen with the win
				// added and the next bet taken, e.g. 1990 + 50 - 10 = 2040.
				Assert.Equal(Number(spinning, "CreditDisplay") + Number(stopped, "WinDisplay") - 10, Number(screens[2 * i + 2], "CreditDisplay"));
			}
			Assert.True(Enumerable.Range(0, 4).Select(i => Reels(screens[2 * i + 1])).Distinct().Count() > 1, "four spins stopped on the same symbols");
		}

		[Fact]
		public void HoldingSpinAutospinsUntilAPressStopsTheReelsAtOnce()
		{
			// Holding starts autospin, and after 10 seconds it has run several spins; a click then
			// ends it. The second hold is followed by a click with no wait, and the screen right
			// after that click must already show stopped reels.
			string[] screens = Screens(Game.Rigged("ClassicSevens", Game.SmallWinsReel).Play(ToMachine + "hold SpinButton 1.5\nwait 10\nscreen\nclick SpinButton\nwait 6\nscreen\n"
				+ "hold SpinButton 1.5\nscreen\nclick SpinButton\nscreen\nwait 4\nscreen\n"));
			Assert.Contains("<ui_button_autospin>", screens[0]);
			Assert.True(Number(screens[0], "LevelDisplay") >= 30, "fewer than three spins in autospin");
			Assert.Contains("<ui_button_spin>", screens[1]);
			Assert.Contains("<ui_button_autospin>", screens[2]);
			Assert.Matches(SpinningReel, screens[2]);
			Assert.Contains("<ui_button_spin>", screens[3]);
			Assert.DoesNotMatch(SpinningReel, screens[3]);
			Assert.DoesNotMatch(SpinningReel, screens[4]);
			// Stopping the second autospin mid-spin still counts that one spin, so the level
			// display rose by exactly one bet of 10.
			Assert.Equal(Number(screens[1], "LevelDisplay") + 10, Number(screens[4], "LevelDisplay"));
		}

		[Fact]
		public void ReachingTheNextLevelOpensTheLevelUpDialogAndUnlocksItsBets()
		{
			// 2000 credits, 250 exp and level 2 granted, so one max-bet spin takes the player to
			// level 3.
			Game game = SavedPlayer(2000, 250, 2);
			string[] screens = Screens(game.Play(ToMachine + "click BetMaxButton\nscreen\nclick SpinButton\nwait 6\nscreen\nclick BetMaxButton\nscreen\nclick PlayNowButton\nwait 4\nscreen\n"));
			Assert.Contains("LevelText \"Level 2\"", screens[0]);
			Assert.Contains("BetDisplay \"50\"", screens[0]);
			Assert.Contains("LevelUpV2Dialog(Clone)", screens[1]);
			// The dialog's heading is upper case, while the lobby-style level text reads "Level
			// 3"; both appear on the same screen.
			Assert.Contains("LevelText \"LEVEL 3\"", screens[1]);
			Assert.Contains("LevelText \"Level 3\"", screens[1]);
			// Max bet after the level-up is 100, a bet unlocked by level 3.
			Assert.Contains("BetDisplay \"100\"", screens[2]);
			// its play-now button opens the machine of the new level
			Assert.Contains("\n  GoldRush\n", screens[3]);
		}

		[Fact]
		public void AWinPastTheBigWinThresholdPlaysTheBigWin()
		{
			// Every reel stops with TripleBar on its top row: the top line pays 20 times the bet, past the threshold of 10.
			string[] screens = Screens(Game.Rigged("ClassicSevens", "<Reel Symbols=\"TripleBar,Blank,Blank\" Weights=\"1,0,0\" />").Play(ToMachine + "click SpinButton\nwait 2\nscreen\nwait 6\nscreen\nclick SpinButton\nwait 1\nscreen\n"));
			// Two seconds into the spin the big win animation is on screen.
			Assert.Contains("Big <bigwin_big>", screens[0]);
			// 20 times the bet of 10.
			Assert.Contains("WinDisplay \"200\"", screens[1]);
			// 2000 - 10 + 200 for the first spin, then - 10 for the second spin's bet.
			Assert.Contains("CreditDisplay \"2,180\"", screens[2]);
		}

		[Fact]
		public void ABetAboveTheCreditsOpensTheOutOfCreditsDialog()
		{
			// 5 credits is below the bet of 10.
			Game game = SavedPlayer(5, 0, 1);
			string screen = game.Play(ToMachine + "click SpinButton\nwait 2\nscreen\n");
			Assert.Contains("OutOfCreditsDialogV2(Clone)", screen);
			Assert.Contains("CreditDisplay \"5\"", screen);
			// No spin started, and the credits stay untouched.
			Assert.DoesNotMatch(SpinningReel, screen);
		}

		[Fact]
		public void LobbyButtonReturnsToTheLobbyWithTheCreditsAsTheyStand()
		{
			// reels of small wins: a bonus round would hold the lobby button back
			string[] screens = Screens(Game.Rigged("ClassicSevens", Game.SmallWinsReel).Play(ToMachine + "click SpinButton\nwait 6\nscreen\nclick LobbyButton\nwait 3\nscreen\n"));
			Assert.StartsWith("scene LobbyLoader", screens[1]);
			// The start credits minus one bet of 10, plus whatever the single spin paid.
			int credits = 1990 + Number(screens[0], "WinDisplay");
			// N0 with the invariant culture groups thousands with commas, as the lobby prints them
			// (e.g. 2,040).
			Assert.Contains("CreditText \"" + credits.ToString("N0", CultureInfo.InvariantCulture) + "\"", screens[1]);
		}

		[Fact]
		public void AnUnlockedMachineOfTheLobbyOpensAndSpins()
		{
			// Level 3 is granted, so GoldRush is unlocked in the lobby.
			Game game = SavedPlayer(2000, 300, 3);
			string[] screens = Screens(game.Play("wait 3\nclick GoldRush\nwait 2\nscreen\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\n" + Spin));
			Assert.Contains("TitleText \"GoldRush\"", screens[0]);
			Assert.Matches(SpinningReel, screens[1]);
			Assert.Contains("<goldrush_bg>", screens[2]);
			Assert.Equal(3, Regex.Matches(screens[2], "Reel\\(Clone\\)").Count);
			Assert.DoesNotMatch(SpinningReel, screens[2]);
		}

		[Fact]
		public void WithoutAnAnticipationElementTheReelsAnticipateOneShortOfTheSmallestFeatureTrigger()
		{
			// LuckyCherries with no Anticipation element, its free spins triggered by three, four or five FreeSpin symbols
			string freeSpins = "<Payout Type=\"Scatter\" Symbol=\"FreeSpin\" Count=\"3\" Amount=\"5\" RewardType=\"FreeSpin\" />";
			// Drops the Anticipation element and adds free-spin payouts for four and five symbols
			// beside the one for three.
			string xml = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "LuckyCherries.xml"))
				.Replace("<Anticipation Symbols=\"BonusRound\" Count=\"2\" />", "")
				.Replace(freeSpins, freeSpins + freeSpins.Replace("Count=\"3\"", "Count=\"4\"") + freeSpins.Replace("Count=\"3\"", "Count=\"5\""));
			SlotConfig config = new SlotConfig(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
			Assert.Contains("FreeSpin", config.Anticipation.Symbols);
			// The smallest trigger count is 3, so anticipation starts at 3 - 1 = 2 FreeSpin
			// symbols.
			Assert.Equal(2, config.Anticipation.Count);
		}

		static string[] Screens(string output)
		{
			// The lookahead splits before each "scene " line and keeps it; Where drops any text
			// printed before the first scene.
			return Regex.Split(output, "^(?=scene )", RegexOptions.Multiline).Where(s => s.StartsWith("scene ")).ToArray();
		}

		static int Number(string screen, string name)
		{
			Match match = Regex.Match(screen, name + " \"([0-9,]+)\"");
			// On failure the message carries the whole screen.
			Assert.True(match.Success, "no " + name + " on the screen:\n" + screen);
			// Commas are stripped before parsing: "2,180" gives 2180.
			return int.Parse(match.Groups[1].Value.Replace(",", ""), CultureInfo.InvariantCulture);
		}

		static string Reels(string screen)
		{
			// Joins the symbol names in screen order, so two stops compare equal only if every
			// symbol matches.
			return string.Join(",", Regex.Matches(screen, "SymbolImage <(\\w+)>").Select(m => m.Groups[1].Value));
		}

		/// <summary>A player saved with these credits, exp and granted level (the save files and the mini save).</summary>
		static Game SavedPlayer(double credits, double exp, int level)
		{
			Game game = new Game();
			// The first start writes the save files, and quit ends it so they can be edited.
			game.Play("wait 3\nquit\n");
			foreach (string file in Directory.GetFiles(game.DataFolder, "User*.dat"))
			{
				string save = File.ReadAllText(file);
				// Replace with count 1 changes only the first match in each file; credits are
				// written as e.g. "2000.0".
				save = new Regex("\"Credits\":[0-9.]+").Replace(save, "\"Credits\":" + credits.ToString("0.0", CultureInfo.InvariantCulture), 1);
				save = new Regex("\"Exp\":[0-9.]+").Replace(save, "\"Exp\":" + exp.ToString("0.0", CultureInfo.InvariantCulture), 1);
				save = new Regex("\"HighestGrantedLevel\":[0-9]+").Replace(save, "\"HighestGrantedLevel\":" + level, 1);
				File.WriteAllText(file, save);
			}
			// The mini save holds just credits and exp separated by a comma.
			File.WriteAllText(Path.Combine(game.DataFolder, "Mini.dat"), credits + "," + exp);
			return game;
		}
	}
}
