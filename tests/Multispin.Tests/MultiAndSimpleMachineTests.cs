/*
 * Plays scripted sessions on the multi-reel and simple machines and reads the dumped screens back
 * as text, pulling display numbers out with a regex so that credit, bet and win arithmetic can be
 * checked. Two tests first edit a machine's resource files through BonusGameTests.Rigged so that
 * its reels stop on known symbols. One test builds a SingleLineSlotMachine straight from its
 * shipped config and asks for the winnings at given stops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Engine;
using Xunit;

namespace Multispin.Tests
{
	public class MultiAndSimpleMachineTests
	{
		/// <summary>
		/// The shared opening collects the start-up reward and pages the lobby forward once, so
		/// that a second-page machine can be clicked.
		/// </summary>
		const string ToPageTwo = "wait 8\nclick CollectButton\nwait 6\nclick NextPageButton\nwait 1\n";

		[Fact]
		public void MultiMachineSpinsItsThreeMachinesAtOneSharedBet()
		{
			string[] screens = Screens(new Game().Play(ToPageTwo + "click TripleSevens\nwait 6\nclick OkButton\nwait 1\n"
				+ "hold SpinButton 1.5\nscreen\nclick SpinButton\nwait 12\nscreen\n"
				+ "click BetAddButton\nwait 1\nscreen\nclick BetMaxButton\nclick BetSubtractButton\nwait 1\nscreen\n"
				+ "click SpinButton\nwait 0.2\nclick SpinButton\nwait 0.8\nclick LobbyButton\nwait 3\nscreen\n"));

			Assert.Contains("ImageSprite <ui_button_autospin>", screens[0]);
			Assert.Contains("BetDisplay \"30\"", screens[0]);
			// The credits must equal the starting 2,500, less one charge of the shared bet of 30
			// (three machines at 10 each), plus the win shown; for example, a win of 40 leaves
			// 2,510.
			Assert.Equal(2500 - 3 * 10 + Number(screens[1], "WinDisplay"), Number(screens[1], "CreditDisplay"));
			Assert.Contains("ImageSprite <ui_button_spin>", screens[1]);
			// BetAdd moves the shared bet up one step from 30 to 60, and BetMax followed by
			// BetSubtract must land on 90.
			Assert.Contains("BetDisplay \"60\"", screens[2]);
			Assert.Contains("BetDisplay \"90\"", screens[3]);
			// Two quick spin clicks followed by the lobby button must still end in the lobby
			// loader.
			Assert.StartsWith("scene LobbyLoader", screens[4]);
		}

		[Fact]
		public void SimpleMachinePlaysEachSpinThroughItsOperationQueue()
		{
			// a copy of the player whose SimpleSevens reels stop with three triple bars on the middle line: 12 times the bet, a mega
			// win here, whose celebration is a prefab of its own beside the big win's
			Game game = BonusGameTests.Rigged("SimpleSevens_Simple", resources =>
			{
				string config = Path.Combine(resources, "SimpleSevens_Simple.xml");
				// Weights 1,0,0 give each reel a single reachable stop, and lowering the threshold
				// to 12 lets the 12-times win count as a mega win.
				File.WriteAllText(config, File.ReadAllText(config).Replace("<Reel Symbols=\"BonusRound\" Weights=\"1\" />", "<Reel Symbols=\"Blank,TripleBar,Blank\" Weights=\"1,0,0\" />")
					.Replace("MegaWinThreshold=\"25\"", "MegaWinThreshold=\"12\""));
				// The mega-win prefab is the big-win prefab with its image swapped, and the
				// appended ref line points the machine's MegaWinAnimation at it.
				File.WriteAllText(Path.Combine(resources, "SimpleMachineMegaWin.prefab"), File.ReadAllText(Path.Combine(resources, "SimpleMachineBigWin.prefab")).Replace("bigwin_big", "bigwin_mega"));
				File.AppendAllText(Path.Combine(resources, "SimpleMachine.prefab"), "ref MegaWinAnimation.Prefab = SimpleMachineMegaWin\n");
			});
			string[] screens = Screens(game.Play(ToPageTwo + "click SimpleSevens\nwait 6\nclick OkButton\nwait 1\n"
				+ "click SpinButton\nwait 0.3\nscreen\nwait 3.9\nscreen\nwait 8.8\nscreen\nclick SpinButton\nwait 10\nscreen\n"));

			// The bet buttons are absent at level 1 and only appear once screens[2] shows level
			// 10.
			Assert.DoesNotContain("BetAddButton [button]", screens[0]);
			// The one bet of 10 has been taken from 2,500 while the reels are still turning.
			Assert.Contains("CreditDisplay \"2,490\"", screens[0]);
			double win = Number(screens[2], "WinDisplay");
			// The win is 12 times the bet of 10.
			Assert.Equal(120, win);
			Assert.Equal(2490 + win, Number(screens[2], "CreditDisplay"));
			Assert.Contains("_win>", screens[2]);
			Assert.Matches("SimpleMachineMegaWin\\(Clone\\) <bigwin_mega>\n +CreditAmount \"", screens[1]);
			Assert.DoesNotContain("SimpleMachineBigWin", screens[1]);
			// During the celebration, its counter sits between 1 and the full win.
			Assert.InRange(Number(screens[1], "CreditAmount"), 1, win);
			Assert.DoesNotContain("SimpleMachineMegaWin", screens[2]);
			Assert.Contains("LevelDisplay \"10\"", screens[2]);
			Assert.Contains("BetAddButton [button]", screens[2]);
			Assert.Contains("LevelDisplay \"20\"", screens[3]);
		}

		[Fact]
		public void SingleLineMachinePaysTheBestPayoutAlongItsLineOnly()
		{
			SingleLineSlotMachine machine;
			using (Stream xml = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Resources", "LuckyLine_config_new.xml")))
			{
				machine = new SingleLineSlotMachine(new SingleLineSlotConfig(xml));
			}

			// Wild, RedSeven, RedSeven on the middle row: three red sevens (50), not also any seven (10)
			Winning[] line = machine.GetWinningsForStop(new List<int> { 15, 7, 3 });
			Assert.Single(line);
			Assert.Equal(50, line[0].Payout.Amount);

			// Three red sevens on the top row, blanks on the line
			Assert.Empty(machine.GetWinningsForStop(new List<int> { 0, 8, 4 }));
		}

		[Fact]
		public void SingleLineMachineLosesAsTheLossBalanceExperimentsVariantSays()
		{
			// LuckyLine, whose spins all lose here: near misses of the blue sevens as its first loss variant, of the red ones
			// as its second, the variant of the LossBalance2 experiment this player is in
			Game game = BonusGameTests.Rigged("LuckyLine", resources =>
			{
				string config = Path.Combine(resources, "LuckyLine_config_new.xml");
				// Singleline lets .* run across line breaks, and the single Loss payout entry
				// makes every spin a loss.
				string xml = Regex.Replace(File.ReadAllText(config), "<PayoutConfigs>.*</PayoutConfigs>", "<PayoutConfigs><PayoutConfig Loss=\"true\" Weight=\"1\" /></PayoutConfigs>", RegexOptions.Singleline);
				// Two LossConfigs elements are written in place of one, and their order is the
				// variant numbering the LossBalance2 experiment selects from.
				File.WriteAllText(config, Regex.Replace(xml, "<LossConfigs>.*</LossConfigs>", "<LossConfigs><LossConfig Pattern=\"BlueSeven,BlueSeven,*\" Weight=\"1\" /></LossConfigs>"
					+ "<LossConfigs><LossConfig Pattern=\"RedSeven,RedSeven,*\" Weight=\"1\" /></LossConfigs>", RegexOptions.Singleline));
			});
			JsonNode gameConfig = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config.txt")));
			// The edited config goes into the player's data folder with FileVersion 100 and a
			// Fixed LossBalance2 of value 1, which selects the second variant.
			gameConfig["FileVersion"] = 100;
			gameConfig["Experiments"].AsArray().Add(new JsonObject { { "Name", "LossBalance2" }, { "Type", "Fixed" }, { "Value", 1 } });
			File.WriteAllText(Path.Combine(game.DataFolder, "Config.txt"), gameConfig.ToJsonString());

			string screen = game.Play("wait 3\nclick NextPageButton\nwait 1\nclick NextPageButton\nwait 1\nclick LuckyLine\nwait 2\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\n"
				+ "click SpinButton\nwait 5\nscreen\n");

			// red sevens on the line of the first two reels, where a stop on a blue seven shows none
			string[] reels = Regex.Split(screen.Substring(screen.IndexOf("    MainSlot\n")), "^        Reel\\(Clone\\)\n", RegexOptions.Multiline);
			Assert.Equal(0, Number(screen, "WinDisplay"));
			Assert.Contains("<symbol_redseven>", reels[1]);
			Assert.Contains("<symbol_redseven>", reels[2]);
		}

		static string[] Screens(string output)
		{
			List<string> screens = new List<string>(Regex.Split(output, "^(?=scene )", RegexOptions.Multiline));
			// Index 0 holds the text before the first scene; it is an empty string when the output
			// starts with a scene.
			screens.RemoveAt(0);
			return screens.ToArray();
		}

		static double Number(string screen, string text)
		{
			// Only digits and commas are captured, so "2,490" parses to 2490 under AllowThousands
			// and the invariant culture. A missing label fails the test with its name instead of
			// throwing.
			Match match = Regex.Match(screen, text + " \"([0-9,]+)\"");
			Assert.True(match.Success, "no " + text + " on the screen");
			return double.Parse(match.Groups[1].Value, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
		}
	}
}
