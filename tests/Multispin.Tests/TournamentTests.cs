/*
 * Drives a rigged copy of the player through scripted clicks and waits, captures the screen text
 * at the script's screen commands, and checks the tournament window, its ladder, its payout and
 * the score written to the local server file. Rigged builds each game: it edits the copied
 * resources to turn tournaments on, shorten them and force the reels, then points the
 * MULTISPIN_PARSE_DATA setting at server.json and, if asked, fills that file with the three
 * entrants. Window cuts the tournament window's indented block out of a screen, so the regexes
 * only see that part. Every test runs ToLobby and then ToMachine before its own steps.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace Multispin.Tests
{
	/// <summary>
	/// Tournaments, played from a copy of the player with the tournament experiments on, 20-second tournaments
	/// and ClassicSevens reels that pay 50 on every spin of the first bet (10).
	/// </summary>
	public class TournamentTests
	{
		/// <summary>
		/// Script steps, one command per line, each ending in a newline so they can be
		/// concatenated; ToMachine expects to start from the lobby that ToLobby reaches.
		/// </summary>
		const string ToLobby = "wait 8\nclick CollectButton\nwait 6\nclick SaleCloseButton\nwait 1\n";
		const string ToMachine = "click ClassicSevens\nwait 2\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\n";

		// Earlier entries of three other players in the bracket of bets up to 500, each scoring at its first second.
		static readonly string[][] Entrants =
		{
			new[] { "g1", "Ana B.", "1000", "1000" },
			new[] { "g2", "Ben C.", "20", "500" },
			new[] { "g3", "Cleo D.", "10", "500" },
		};

		[Fact]
		public void EnteringAMachineStartsATournamentAgainstEarlierEntriesAndWinsRaiseTheScore()
		{
			string[] screens = BonusGameTests.Screens(Rigged(true).Play(ToLobby + ToMachine
				+ "screen\nclick SpinButton\nwait 3\nclick SpinButton\nwait 8\nscreen\n"));
			string ladder = Window(screens[0]);
			Assert.Contains("LadderScreen", ladder);
			Assert.Equal(2, Regex.Matches(ladder, "NameText \"(Ana B\\.|Ben C\\.|Cleo D\\.)\"").Count);
			Assert.Matches("TimerValue \"00:1[5-9]\"", ladder);
			// Keeps the starting seconds for the later check that at least five seconds have
			// passed; a start of 18, for example, allows 0 to 13 after the spins and 11 seconds of
			// waits.
			int start = int.Parse(Regex.Match(ladder, "TimerValue \"00:(\\d\\d)\"").Groups[1].Value);
			Assert.Matches("NameText \"You\"\n", ladder);

			ladder = Window(screens[1]);
			// Two spins at 50 each give the player 100, below Ana B.'s 1,000 and above the other
			// entrants' 20 and 10, hence second place.
			Assert.Matches("RankText \"1st\"\n +ScoreText \"1,000\"\n.*\n +NameText \"Ana B\\.\"", ladder);
			Assert.Matches("RankText \"2nd\"\n +ScoreText \"100\"\n.*\n +NameText \"You\"", ladder);
			Assert.InRange(int.Parse(Regex.Match(ladder, "TimerValue \"00:(\\d\\d)\"").Groups[1].Value), 0, start - 5);
		}

		[Fact]
		public void WhenTheTimeIsUpThePlacePaysOnceAndTheEntryIsSubmitted()
		{
			Game game = Rigged(true);
			// Logs in before entering the machine; the waits of 11 and then 7 seconds carry play
			// past the 20-second end, so the second capture shows the result.
			string[] screens = BonusGameTests.Screens(game.Play(ToLobby + SocialTests.LogIn + ToMachine
				+ "click SpinButton\nwait 3\nclick SpinButton\nwait 11\nscreen\nwait 7\nscreen\nclick OkButton\nwait 1\nclick LobbyButton\nwait 4\nscreen\n"));
			double before = BonusGameTests.Number(screens[0], "CreditDisplay \"");
			Assert.Contains("LadderScreen", screens[0]);

			// the pool of the entrants' bets (2,000) and the player's (20): 30% for the second place
			Assert.Contains("PlaceText \"You finished 2nd!\"", screens[1]);
			// 1,000 + 500 + 500 + 20 = 2,020, and 30% of 2,020 is 606.
			Assert.Contains("RewardText \"You won 606 credits!\"", screens[1]);
			Assert.Matches("ResultScreen\n +ResultText \"Superb!\"\n +RankValue \"2nd\"\n +PrizeValue \"606\"", Window(screens[1]));
			Assert.DoesNotContain("TournamentResults", screens[2]);
			Assert.Equal(before + 606, BonusGameTests.Number(screens[2], "CreditText \""));

			// The player's own entry is the last in the same server.json the entrants came from:
			// score 100 from two wins of 50, spend 20 from two bets of 10.
			JsonNode score = JsonNode.Parse(File.ReadAllText(ServerData(game)))["scores"].AsArray().Last();
			Assert.Equal("Global500", (string)score["machineName"]);
			Assert.Equal(100, (double)score["finalScore"]);
			Assert.Equal(20, (double)score["finalSpend"]);
			Assert.DoesNotContain((string)score["gameUserId"], Entrants.Select(e => e[0]));
		}

		[Fact]
		public void TournamentWindowOpensClosesAndTheMenuHasTheTournamentRowWithItsToggle()
		{
			string[] screens = BonusGameTests.Screens(Rigged(true).Play(ToLobby + ToMachine
				+ "screen\nclick OpenTab\nwait 1\nscreen\nclick OpenTab\nwait 1\nscreen\nclick CloseButton\nwait 1\nscreen\nclick ModalBG\nwait 1\nscreen\n"
				+ "click MenuButton\nwait 1\nscreen\n"));
			// Each OpenTab click flips the icon: close icon on entry, open icon after the first
			// click, close icon again after the second.
			Assert.Contains("OpenTabCloseIcon <tournament_tab_close>", Window(screens[0]));
			Assert.Contains("OpenTabOpenIcon <tournament_tab_open>", Window(screens[1]));
			Assert.DoesNotContain("OpenTabCloseIcon", Window(screens[1]));
			Assert.Contains("OpenTabCloseIcon <tournament_tab_close>", Window(screens[2]));
			// the close button slides the window screen out over the slot UI's backdrop; a tap on the backdrop slides it back
			Assert.DoesNotContain("ModalBG", screens[2]);
			Assert.Contains("ModalBG [button]", screens[3]);
			Assert.DoesNotContain("ModalBG", screens[4]);
			// the machine's menu: map and help, no quick-spin row (its experiment is off), the tournament row with its on button, as the player hasn't turned tournaments off
			Assert.Matches("MapButton \\[button\\]\n +HelpButton \\[button\\]\n +QuickTournamentRow \\[button\\]\n +QuickTournamentOn \\[button\\]\n +SupportButton \\[button\\]", screens[5]);
		}

		[Fact]
		public void WithoutEntrantsTheWindowSaysSoAndTheMachinePlaysOn()
		{
			string[] screens = BonusGameTests.Screens(Rigged(false).Play(ToLobby + ToMachine
				+ "wait 2\nscreen\nclick TryAgainButton\nwait 1\nclick SpinButton\nwait 5\nscreen\n"));
			// Both captures, before and after Try again, keep the no-tournament message, so
			// retrying finds no tournament either.
			foreach (string screen in screens)
			{
				Assert.Matches("CannotConnectScreen\n +CannotConnectText \"No tournament right now\"\n +TryAgainButton \\[button\\]", Window(screen));
				Assert.DoesNotContain("LadderScreen", screen);
			}
			// The machine still spins: 0 before any spin, 50 after the one spin.
			Assert.Contains("WinDisplay \"0\"", screens[0]);
			Assert.Contains("WinDisplay \"50\"", screens[1]);
		}

		/// <summary>The tournament window's part of the screen.</summary>
		static string Window(string screen)
		{
			// Matches the TournamentWindow line and every following line indented further than it,
			// stopping at the first line at the same or a shallower depth.
			Match window = Regex.Match(screen, "\n( +)TournamentWindow\n(\\1 .*\n)*");
			Assert.True(window.Success, "no tournament window on the screen:\n" + screen);
			return window.Value;
		}

		static string ServerData(Game game)
		{
			return Path.Combine(game.DataFolder, "server.json");
		}

		/// <summary>A game from the rigged copy of the player, whose server holds the entrants' entries or nothing.</summary>
		static Game Rigged(bool entrants)
		{
			Game game = Game.Rigged("ClassicSevens", null, resources =>
			{
				// Adds both experiments at the start of the Experiments array; Edit fails the test
				// when its anchor text is missing, so a changed resource file is caught instead of
				// being left unedited.
				Edit(Path.Combine(resources, "Config.txt"), "\"Experiments\": [", "\"Experiments\": [ { \"Name\": \"TournamentsV2\", \"Type\": \"Fixed\", \"Value\": 1 }, { \"Name\": \"TournamentRecordingEnabled\", \"Type\": \"Fixed\", \"Value\": 1 },");
				Edit(Path.Combine(resources, "Game.xml"), "Time=\"300\"", "Time=\"20\"");
				int reel = 0;
				string machine = Path.Combine(resources, "ClassicSevens.xml");
				// Replaces every Reel element in document order: ++reel < 3 makes the first two
				// reels only Cherry and the rest only Blank, each with weight 1, so every spin
				// lands the same symbols.
				File.WriteAllText(machine, Regex.Replace(File.ReadAllText(machine), "<Reel Symbols=\"[^\"]*\"\\s+Weights=\"[^\"]*\" />",
					m => "<Reel Symbols=\"" + (++reel < 3 ? "Cherry" : "Blank") + "\" Weights=\"1\" />"));
			});
			// Set before any Play so the game reads its server data from this file; without
			// entrants this method does not write the file.
			game.Settings["MULTISPIN_PARSE_DATA"] = ServerData(game);
			if (entrants)
			{
				JsonArray players = new JsonArray();
				JsonArray scores = new JsonArray();
				foreach (string[] e in Entrants)
				{
					players.Add(new JsonObject { { "gameUserId", e[0] }, { "screenName", e[1] }, { "networkId_Facebook", "" } });
					// runData is a JSON string holding one step that goes from 0 to the entry's
					// score at time 1.
					scores.Add(new JsonObject
					{
						{ "gameUserId", e[0] }, { "machineName", "Global500" }, { "level", 1 }, { "finalScore", double.Parse(e[2], CultureInfo.InvariantCulture) },
						{ "finalSpend", double.Parse(e[3], CultureInfo.InvariantCulture) }, { "finalSpins", 10 }, { "vipPoints", 0 },
						{ "runData", "[{\"time\":1,\"start\":0,\"end\":" + e[2] + "}]" },
					});
				}
				File.WriteAllText(ServerData(game), new JsonObject { { "players", players }, { "scores", scores } }.ToJsonString());
			}
			return game;
		}

		static void Edit(string file, string from, string to)
		{
			string text = File.ReadAllText(file);
			Assert.Contains(from, text);
			File.WriteAllText(file, text.Replace(from, to));
		}
	}
}
