/*
 * End-to-end tests of lobby features: the hourly and wheel bonuses, the daily streak, the machine
 * carousel, the lobby menu, the VIP lounge and cross promotions. Most tests start the player once
 * to collect the opening bonus and quit, which leaves a User*.dat save. EditSave then changes the
 * newest save, and a second start plays from it. Remote config, bundles and promotion files are
 * written into the data folder before a start, and Shots cuts the printed output into screens. The
 * last test runs the game inside the test process to reach its objects directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Multispin.Tests
{
	public class LobbyFeatureTests
	{
		[Fact]
		public void HourlyBonusPaysWithTheVIPShareThenCountsDown()
		{
			Game game = new Game();
			// Collecting the opening bonus and quitting leaves the save that EditSave needs; the
			// next start shows 2,500 credits.
			game.Play("wait 8\nclick CollectButton\nwait 3\nquit\n");
			// Assigning the whole VIPPoints object also works when the save has no entry for it
			// yet.
			EditSave(game, user => user["Resources"]["VIPPoints"] = new JsonObject { { "Name", "VIPPoints" }, { "Count", 6000 } });

			string screen = game.Play("wait 3\nscreen\nclick DailyBonusButton\nwait 1\nscreen\nwait 7\nscreen\nclick DailyBonusButton\nwait 4\nscreen\n");
			string[] shots = Shots(screen);
			Assert.Contains("DailyBonusText \"Ready\"", shots[0]);
			Assert.Contains("CreditText \"2,500\"", shots[0]);
			// 100 at level 1, doubled by the running Double Bonus event, and 30% of the 100 for the Gold tier
			Assert.Contains("TextMesh \"+100 Credits\"", shots[1]);
			Assert.Contains("TextMesh \"+130 Bonus\"", shots[1]);
			// 2,500 + 100 + 130 = 2,730; the same total after the second click shows that click
			// paid nothing.
			Assert.Contains("CreditText \"2,730\"", shots[2]);
			Assert.Contains("CreditText \"2,730\"", shots[3]);
			Assert.DoesNotContain("+100 Credits", shots[3]);
			string before = Countdown(shots[2]);
			string after = Countdown(shots[3]);
			Assert.Matches("^\\d\\d:\\d\\d$", after);
			// Both countdowns are zero-padded MM:SS, so ordinal order matches time order: "59:58"
			// compares lower than "59:59".
			Assert.True(string.CompareOrdinal(after, before) < 0, before + " then " + after);
		}

		[Fact]
		public void BonusWheelStopsOnARewardAndPaysIt()
		{
			Game game = new Game();
			// Runs the wheel copy of the player; the screens are the wheel, the stopped prize, the
			// lobby after paying and a second bonus click.
			string screen = PlayWithWheelBonus(game, "wait 8\nclick CollectButton\nwait 3\nclick DailyBonusButton\nwait 1\nscreen\nclick SpinButton\nwait 10\nscreen\nwait 8\nscreen\nclick DailyBonusButton\nwait 1\nscreen\n");
			string[] shots = Shots(screen);
			Assert.Contains("LobbyWheel(Clone)", shots[0]);
			Assert.Contains("CreditText \"2,500\"", shots[0]);
			Match prize = Regex.Match(shots[1], "PrizeAmountText \"([\\d,.]+)(K?)\"");
			Assert.True(prize.Success, shots[1]);
			// A prize of "1.5K" gives 1.5 × 1,000 = 1,500; "2,500" parses with its thousands
			// separator to 2,500.
			double won = double.Parse(prize.Groups[1].Value, NumberStyles.Number, CultureInfo.InvariantCulture) * (prize.Groups[2].Value == "K" ? 1000 : 1);
			Assert.DoesNotContain("LobbyWheel(Clone)", shots[2]);
			// 2,500 + 1,500 formats as "4,000" with N0 in the invariant culture, matching the
			// lobby's credit text.
			Assert.Contains("CreditText \"" + (2500 + won).ToString("N0", CultureInfo.InvariantCulture) + "\"", shots[2]);
			Assert.Matches("DailyBonusText \"\\d\\d:\\d\\d\"", shots[2]);
			Assert.DoesNotContain("LobbyWheel(Clone)", shots[3]);
		}

		[Fact]
		public void StartOnTheDayAfterAStartOpensTheStreakBonus()
		{
			Game game = new Game();
			game.Play("wait 8\nclick CollectButton\nwait 3\nquit\n");
			// A streak date of yesterday makes this start the second day of the streak.
			EditSave(game, user => user["Dates"]["ConsecutiveDailyBonusLocale"] = DateTime.Now.AddDays(-1));

			string screen = game.Play("wait 8\nscreen\nclick CollectButton\nwait 5\nscreen\n");
			string[] shots = Shots(screen);
			Assert.Matches("Day2\n +Text \"Today\"", shots[0]);
			Assert.Contains("MultiplierText \"x2\"", shots[0]);
			Assert.Contains("TotalText \"1,000\"", shots[0]);
			Assert.DoesNotContain("DailyBonusDialog", shots[1]);
			// 2,500 plus the streak total of 1,000 gives 3,500.
			Assert.Contains("CreditText \"3,500\"", shots[1]);
		}

		[Fact]
		public void CarouselMovesToTheMachineBannerThatOpensItsMachine()
		{
			Game game = new Game();
			game.Play("wait 8\nclick CollectButton\nwait 3\nquit\n");
			EditSave(game, user =>
			{
				user["Exp"] = 4700;
				user["HighestGrantedLevel"] = 9;
			});

			string screen = game.Play("wait 3\nclick MachineBanner(Clone)\nwait 1\nscreen\nclick RightScrollArrow\nwait 1\nclick MachineBanner(Clone)\nwait 2\nscreen\n");
			string[] shots = Shots(screen);
			// The lazy (.*\n)*? spans any lines between the sale banner and the next machine
			// banner, because . does not match a newline.
			Assert.Matches("SaleBanner\\(Clone\\) \\[button\\][^\n]*\n(.*\n)*? +MachineBanner\\(Clone\\) \\[button\\]", shots[0]);
			// After the first banner click the lobby scene is still shown; the machine is selected
			// only by the click after the arrow.
			Assert.StartsWith("scene LobbyLoader", shots[0]);
			Assert.Contains("selectMachine {machine=FruitFrenzy", game.Log);
			Assert.StartsWith("scene Slot", shots[1]);
		}

		[Fact]
		public void LobbyMenuHidesTheMachineRowsAndTurnsMusicAndSoundOffAndOnForGood()
		{
			Game game = new Game();
			string first = game.Play("wait 8\nclick CollectButton\nwait 1\nclick SaleCloseButton\nwait 1\nclick MenuButton\nwait 1\nclick MuteMusic\nclick MuteSound\nwait 1\nscreen\nclick CloseButton\nwait 1\nquit\n");
			Assert.Contains("MuteMusicGray [button]", first);
			Assert.Contains("MuteSoundGray [button]", first);
			// the lobby's menu has no map, help or quick-spin row
			Assert.Matches("MenuDialog\\(Clone\\)\n +PurchaseButton \\[button\\]\n(.*\n)*? +SupportButton \\[button\\]", first);
			Assert.DoesNotContain("MapButton", first);
			Assert.DoesNotContain("HelpButton", first);
			Assert.DoesNotContain("QuickSpin", first);

			// A new start reads the mute choices back from the first run, so both buttons stay
			// gray until clicked again.
			string[] shots = Shots(game.Play("wait 4\nclick MenuButton\nwait 1\nscreen\nclick MuteMusicGray\nclick MuteSoundGray\nwait 1\nscreen\n"));
			Assert.Contains("MuteMusicGray [button]", shots[0]);
			Assert.Contains("MuteSoundGray [button]", shots[0]);
			Assert.Contains("MuteMusic [button]", shots[1]);
			Assert.Contains("MuteSound [button]", shots[1]);
			// No name containing Gray left means both buttons are back on.
			Assert.DoesNotContain("Gray", shots[1]);
		}

		[Fact]
		public void VIPLoungeCardsAreLockedByTierAndItsLobbyButtonGoesBack()
		{
			Game game = new Game();
			WriteConfig(game, "VIPLobby");
			game.Play("wait 8\nclick CollectButton\nwait 3\nquit\n");
			// 2,000 VIP points is the Silver tier: the DiamondDeluxe card is open, but the Gold
			// WildWest card is not.
			EditSave(game, user => user["Resources"]["VIPPoints"] = new JsonObject { { "Name", "VIPPoints" }, { "Count", 2000 } });

			string[] shots = Shots(game.Play("wait 3\nclick VIPLoungeButton\nwait 3\nscreen\nclick LobbyButton\nwait 3\nscreen\n"));
			string lounge = shots[0];
			Assert.Contains("VIPTierName \"SILVER MEMBER\"", lounge);
			int silver = lounge.IndexOf("DiamondDeluxe [button]");
			int gold = lounge.IndexOf("WildWest [button]");
			// Positions in the printed screen: everything between the two cards must show no lock,
			// and the text from WildWest on starts with its Gold lock.
			Assert.True(silver > 0 && gold > silver, lounge);
			Assert.DoesNotContain("LockIcon", lounge.Substring(silver, gold - silver));
			Assert.Matches("^WildWest \\[button\\]\n +LockIcon <Gold>", lounge.Substring(gold));
			Assert.Contains("\n  Lobby\n", shots[1]);
			Assert.DoesNotContain("\n  VIPLounge\n", shots[1]);
		}

		[Fact]
		public void CrossPromoDialogShowsOnceASessionAndCountsItsClick()
		{
			Game game = new Game();
			WriteConfig(game, "VIPLobby", "XPromoLobbyDialog");
			string content = Path.Combine(game.DataFolder, "content");
			Directory.CreateDirectory(Path.Combine(content, "CrossPromo"));
			File.WriteAllText(Path.Combine(content, "CrossPromo", "Dialog.png"), "PNG");
			File.WriteAllText(Path.Combine(content, "CrossPromo", "CrossPromotions.txt"), new JsonArray(new JsonObject
			{
				{ "ID", "OtherGame" },
				{ "Placement", "Lobby" },
				{ "ClassicDialogURL", new Uri(Path.Combine(content, "CrossPromo", "Dialog.png")).AbsoluteUri },
				{ "LinkURL", "https://store.example/othergame" },
				{ "ClickLimit", 1 },
			}).ToJsonString());
			// Play copies Settings into the process environment at start, so the content folder
			// must be set before it.
			game.Settings["MULTISPIN_CONTENT_BASE"] = new Uri(content).AbsoluteUri;
			game.Play("wait 8\nclick CollectButton\nwait 3\nquit\n");
			EditSave(game, user =>
			{
				user["Exp"] = 1000;
				user["HighestGrantedLevel"] = 5;
			});

			// the promotion loads after the lobby is up: the dialog shows when a lobby next starts
			string[] shots = Shots(game.Play("wait 4\nscreen\nclick VIPLoungeButton\nwait 3\nscreen\nclick PlayButton\nwait 1\nclick LobbyButton\nwait 3\nscreen\nquit\n"));
			// The dialog appears only in the lounge, after the promotion has loaded, and coming
			// back from the machine does not show it again.
			Assert.DoesNotContain("XPromoDialog", shots[0]);
			Assert.Contains("XPromoDialog(Clone)", shots[1]);
			Assert.DoesNotContain("XPromoDialog", shots[2]);
			Assert.Contains("CrossPromoClick {promoID=OtherGame", game.Log);
			// The save written last holds one click on the promotion.
			Assert.Equal(1, (double)NewestSave(game)["Resources"]["PromoClick_OtherGame"]["Count"]);
		}

		[Fact]
		public void CarouselCrossPromoBannerShowsThePromotionAndItsClickOpensTheLinkOnce()
		{
			Game game = new Game();
			WriteConfig(game, "XPromoLobby");
			string content = Path.Combine(game.DataFolder, "content");
			Directory.CreateDirectory(Path.Combine(content, "CrossPromo"));
			File.WriteAllText(Path.Combine(content, "CrossPromo", "Lobby.png"), "PNG");
			string image = new Uri(Path.Combine(content, "CrossPromo", "Lobby.png")).AbsoluteUri;
			File.WriteAllText(Path.Combine(content, "CrossPromo", "CrossPromotions.txt"), new JsonArray(new JsonObject
			{
				{ "ID", "OtherGame" },
				{ "Placement", "Lobby" },
				{ "ClassicLobbyURL", image },
				{ "CarouselImageURL", image },
				{ "LinkURL", "https://store.example/othergame" },
				{ "ClickLimit", 1 },
			}).ToJsonString());
			// Starts from the shipped Bundles.bytes, raises Version to 100 as WriteConfig does for
			// Config.txt, and puts the cross-promotion banner first in the carousel.
			XDocument bundles = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "Bundles.bytes"));
			bundles.Root.SetAttributeValue("Version", 100);
			bundles.Root.Element("LobbyCarousel").AddFirst(XElement.Parse("<CarouselItem CarouselPrefab=\"CrossPromoBanner\" CarouselType=\"CrossPromo\" />"));
			bundles.Save(Path.Combine(game.DataFolder, "Bundles.bytes"));
			game.Settings["MULTISPIN_CONTENT_BASE"] = new Uri(content).AbsoluteUri;
			game.Play("wait 8\nclick CollectButton\nwait 3\nquit\n");
			EditSave(game, user =>
			{
				user["Exp"] = 1000;
				user["HighestGrantedLevel"] = 5;
			});

			string[] shots = Shots(game.Play("wait 4\nscreen\nclick CrossPromoBanner(Clone)\nwait 1\nquit\n"));
			Assert.Contains("CrossPromoBanner(Clone) [button] <Image>", shots[0]);
			// The link must open exactly once for the single click.
			Assert.Single(Regex.Matches(game.Log, "OpenURL: https://store.example/othergame"));
			Assert.Contains("CrossPromoClick {promoID=OtherGame", game.Log);

			// its one click used up, the promotion is not offered again
			Assert.DoesNotContain("CrossPromoBanner", game.Play("wait 4\nscreen\n"));
		}

		/// <summary>The screens printed, one for each 'screen' command.</summary>
		static string[] Shots(string output)
		{
			// The lookahead splits before each line starting "scene " without consuming it, so
			// each chunk keeps its header; Where drops any text before the first screen, such as
			// clicked lines.
			return Regex.Split(output, "^(?=scene )", RegexOptions.Multiline).Where(s => s.StartsWith("scene ")).ToArray();
		}

		static string Countdown(string shot)
		{
			// Returns empty when the screen shows no MM:SS countdown, for example while it reads
			// Ready.
			return Regex.Match(shot, "DailyBonusText \"(\\d\\d:\\d\\d)\"").Groups[1].Value;
		}

		static JsonObject NewestSave(Game game)
		{
			// The newest User*.dat by write time is taken as the current save; Last throws if the
			// folder has none.
			string newest = Directory.GetFiles(game.DataFolder, "User*.dat").OrderBy(File.GetLastWriteTimeUtc).Last();
			return JsonNode.Parse(File.ReadAllText(newest)).AsObject();
		}

		/// <summary>Changes the saved player between two starts.</summary>
		static void EditSave(Game game, Action<JsonObject> edit)
		{
			string newest = Directory.GetFiles(game.DataFolder, "User*.dat").OrderBy(File.GetLastWriteTimeUtc).Last();
			JsonObject user = JsonNode.Parse(File.ReadAllText(newest)).AsObject();
			edit(user);
			// The file is written back in place, so this must run between starts, while no player
			// process is using it.
			File.WriteAllText(newest, user.ToJsonString());
		}

		/// <summary>The shipped remote config as a newer one on disk, with no challenge and these experiments on.</summary>
		internal static void WriteConfig(Game game, params string[] experiments)
		{
			JsonObject config = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config.txt"))).AsObject();
			config["FileVersion"] = 100;
			// An empty Challenges list leaves no challenge in the config; each experiment is added
			// with type Fixed and value 1.
			config["Challenges"] = new JsonArray();
			foreach (string experiment in experiments)
			{
				config["Experiments"].AsArray().Add(new JsonObject { { "Name", experiment }, { "Type", "Fixed" }, { "Value", 1 } });
			}
			File.WriteAllText(Path.Combine(game.DataFolder, "Config.txt"), config.ToJsonString());
		}

		/// <summary>Plays a copy of the player whose game config gives the lobby bonus as the wheel.</summary>
		static string PlayWithWheelBonus(Game game, string commands)
		{
			// The copy sits next to the test's own data folder, so each test gets its own wheel
			// player.
			string player = game.DataFolder + "-wheel-player";
			foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
			{
				string relative = Path.GetRelativePath(AppContext.BaseDirectory, file);
				// Copies only the Resources tree and the top-level player, Multispin, Stubs and
				// Newtonsoft.Json files; [^\\/]+ stops at a path separator, so nested files
				// outside Resources are left out.
				if (relative.StartsWith("Resources") || Regex.IsMatch(relative, "^(player|Multispin|Stubs|Newtonsoft\\.Json)\\.[^\\\\/]+$"))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(player, relative)));
					File.Copy(file, Path.Combine(player, relative));
				}
			}
			string gameConfig = Path.Combine(player, "Resources", "Game.xml");
			// Only this attribute changes; if the text is not found, the copy keeps the shipped
			// bonus type.
			File.WriteAllText(gameConfig, File.ReadAllText(gameConfig).Replace("DailyBonusType=\"CollectCoin\"", "DailyBonusType=\"Wheel\""));

			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(player, "player.dll") + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			start.Environment["MULTISPIN_DATA"] = game.DataFolder;
			foreach (KeyValuePair<string, string> setting in game.Settings)
			{
				start.Environment[setting.Key] = setting.Value;
			}
			using (Process process = Process.Start(start))
			{
				// An empty handler still lets BeginErrorReadLine drain standard error, so a full
				// error pipe cannot stall the player.
				process.ErrorDataReceived += (sender, e) => { };
				process.BeginErrorReadLine();
				process.StandardInput.Write(commands);
				process.StandardInput.Close();
				string screen = process.StandardOutput.ReadToEnd();
				// 300,000 ms is five minutes; the output has already been read to its end before
				// this wait.
				Assert.True(process.WaitForExit(300000), "the player did not exit");
				return screen;
			}
		}
	}

	/// <summary>The lobby's jobs that need the game's own objects: the test does those in the game's process.</summary>
	[Collection(InProcess.Collection)]
	public class LobbyInProcessTests
	{
		[Fact]
		public void VIPPagePopulatedAgainOpensItsMachineOnceAndAnIncentivePaidInTheMachineLeavesItPlaying()
		{
			Game data = new Game();
			LobbyFeatureTests.WriteConfig(data, "VIPLobby");
			// The Game here only prepares the data folder and config; the play itself runs through
			// InProcess on that folder.
			using (InProcess game = new InProcess(data.DataFolder))
			{
				game.Play(SocialTests.ToLobby);
				// Setting the VIP points in memory after reaching the lobby takes the place of
				// editing the save.
				UserManager.Instance.User.GetResource("VIPPoints").Count = 2000;
				game.Play("click VIPLoungeButton\nwait 3\n");
				VIPLobbyPage page = UnityEngine.Object.FindObjectOfType<VIPLobbyPage>();
				// Config is a non-public property declared on LobbyPage; it is read by reflection
				// so Populate runs a second time on the open page with the same layout.
				page.Populate((Engine.LobbyLayoutConfig)typeof(LobbyPage).GetProperty("Config", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page));
				game.Play("click DiamondDeluxe\nwait 3\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\n");
				// Exactly one selectMachine line shows that the second Populate did not make the
				// click open the machine twice.
				Assert.Single(Regex.Matches(game.Log, "selectMachine \\{machine=DiamondDeluxe"));
				Assert.IsType<PlayingGameState>(GameStateMachine.Instance.CurrentState);

				// the casino lobby and the lounge are gone: the link reward paid in the machine reloads neither
				IncentiveManager.Instance.CreateAndFlushDailyLinkRewards("Spring");
				Assert.IsType<PlayingGameState>(GameStateMachine.Instance.CurrentState);
				// The lobby button still leads to the lobby loader, which is the first screen
				// printed after the click.
				Assert.StartsWith("clicked LobbyButton\nscene LobbyLoader\n", game.Play("click LobbyButton\nwait 4\nscreen\n"));
			}
		}
	}
}
