using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Multispin.Tests
{
	/// <summary>
	/// The machines' features besides the bonus game: LuckyCherries' free spins, DiamondDeluxe's hype moments and the
	/// mystery symbols of the single-line LuckyLine machines. Each runs a copy of the player whose machine is open at level 1.
	/// </summary>
	public class FreeSpinHypeMysteryTests
	{
		/// <summary>
		/// {0} takes the machine name.
		/// </summary>
		const string ToMachine = "wait 3\nclick {0}\nwait 2\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\n";

		[Fact]
		public void FreeSpinsPlayWithoutBetsAndBringTheirTotalBack()
		{
			// Three FreeSpin symbols give three free spins here (five as shipped); each free spin shows cherries along the top line
			// only (5 times the bet of 10).
			Game game = BonusGameTests.Rigged("LuckyCherries", resources =>
			{
				string config = Path.Combine(resources, "LuckyCherries.xml");
				// The BonusRound reel becomes FreeSpin, so the first spin lands the free spins.
				Edit(config, "<Reel Symbols=\"BonusRound\"", "<Reel Symbols=\"FreeSpin\"");
				Edit(config, "Amount=\"5\" RewardType=\"FreeSpin\"", "Amount=\"3\" RewardType=\"FreeSpin\"");
				Edit(Path.Combine(resources, "LuckyCherriesFreeSpins.xml"), "<Reel Symbols=\"[^\"]*\"\\s+Weights=\"[^\"]*\" />", "<Reel Symbols=\"Cherry,Blank,Blank\" Weights=\"1,0,0\" />");
			});
			string[] screens = BonusGameTests.Screens(game.Play(string.Format(ToMachine, "LuckyCherries")
				+ "click SpinButton\nwait 6.5\nscreen\nclick TransitionDialog\nwait 6\nscreen\nwait 11.5\nscreen\nwait 5\nscreen\nwait 4\nclick LobbyButton\nwait 3\nscreen\n"));

			Assert.Contains("TransitionDialog [button] \"TOUCH TO BEGIN\"", screens[0]);
			Assert.Contains("LargeNotifDisplay \"3 Free Power Spins!\"", screens[0]);
			Assert.Contains("    FreeSpinSlot\n", screens[1]);
			Assert.DoesNotContain("    MainSlot\n", screens[1]);
			Assert.Matches("NotifDisplay \"[12] Free Spins Left!\"", screens[1]);
			// 2,000 less the one paid bet of 10; the free spins charge nothing.
			Assert.Contains("CreditDisplay \"1,990\"", screens[1]);
			Assert.Contains("SummaryText \"You won 150 credits!\"", screens[2]);
			Assert.Contains("    MainSlot\n", screens[3]);
			Assert.DoesNotContain("FreeSpinSlot", screens[3]);
			// Three free spins of 5 × 10 each make 150.
			Assert.Equal(3 * 50, BonusGameTests.Number(screens[3], "WinDisplay \""));
			Assert.Contains("SpinButton [button]", screens[3]);
			Assert.StartsWith("scene LobbyLoader", screens[4]);
			Assert.Equal(1990 + 3 * 50, BonusGameTests.Number(screens[4], "CreditText \""));
		}

		[Fact]
		public void AWinCalledForAHypeRespinsAReelBeforeTheReelsSettle()
		{
			// Every spin shows cherries along the top line (5 times the bet of 10) and calls for a single-reel respin.
			Game game = BonusGameTests.Rigged("DiamondDeluxe", resources =>
			{
				string config = Path.Combine(resources, "DiamondDeluxe.xml");
				// Only a reel written exactly this way is replaced.
				Edit(config, "<Reel Symbols=\"BonusRound\" Weights=\"1\" />", "<Reel Symbols=\"Cherry,Blank,Blank\" Weights=\"1,0,0\" />");
				Edit(config, "<Hype [^>]*/>", "<Hype RespinSingle=\"1\" />");
			});
			string[] screens = BonusGameTests.Screens(game.Play(string.Format(ToMachine, "DiamondDeluxe")
				+ "click SpinButton\nwait 1.7\nscreen\nwait 1.3\nscreen\nwait 5\nscreen\n"));

			// All reels stop once (the last on a lesser stop), then the last one spins again and lands the spin's own stop.
			Assert.Equal(new[] { false, false, false }, Spinning(screens[0]));
			// At 3.0 seconds only the last reel spins again, and nothing is paid yet.
			Assert.Equal(new[] { false, false, true }, Spinning(screens[1]));
			Assert.Equal(0, BonusGameTests.Number(screens[1], "WinDisplay \""));
			Assert.Equal(new[] { false, false, false }, Spinning(screens[2]));
			Assert.Equal(50, BonusGameTests.Number(screens[2], "WinDisplay \""));
		}

		[Fact]
		public void MysterySymbolsOnTheLineTurnIntoOneSymbolBeforeTheLineIsPaid()
		{
			// LuckyLine, the single-line machine of LuckyLine's config (as a new machine balance is delivered), whose reels hold
			// only Mystery symbols here, turning into Bar (pays 8 times the bet of 10) or Cherry (5 times).
			Game game = BonusGameTests.Rigged("LuckyLine", resources =>
			{
				string config = Path.Combine(resources, "LuckyLine_config_new.xml");
				Edit(config, "<Reel Symbols=\"[^\"]*\" />", "<Reel Symbols=\"Mystery\" />");
				// With equal weights, either symbol is as likely as the other.
				Edit(config, "Substitutes=\"[^\"]*\" Weights=\"[^\"]*\"", "Substitutes=\"Bar,Cherry\" Weights=\"1,1\"");
			});
			// LuckyLine sits two lobby pages on.
			string[] screens = BonusGameTests.Screens(game.Play("wait 3\nclick NextPageButton\nwait 1\nclick NextPageButton\nwait 1\n" + string.Format(ToMachine, "LuckyLine")
				+ "click SpinButton\nwait 2.5\nscreen\nwait 11\nscreen\nclick LobbyButton\nwait 3\nscreen\n"));

			string[] revealing = Reels(screens[0]);
			Assert.Contains("LuckyLine_MysteryReel(Clone)", revealing[0]);
			// Each piece starts right after its Reel(Clone) line, so ^ anchors to the reel's first
			// symbol.
			Assert.All(revealing, reel => Assert.Matches("^ +SymbolView\\(Clone\\)\n +SymbolImage <symbol_mystery>\n", reel));
			Assert.Equal(0, BonusGameTests.Number(screens[0], "WinDisplay \""));

			string[] revealed = Reels(screens[1]);
			string symbol = Regex.Match(revealed[0], "<symbol_(\\w+)>").Groups[1].Value;
			Assert.Contains(symbol, new[] { "bar", "cherry" });
			// Every reel holds exactly the one revealed symbol.
			Assert.All(revealed, reel => Assert.Equal(new[] { symbol }, Regex.Matches(reel, "<symbol_(\\w+)>").Select(m => m.Groups[1].Value)));
			// Bar pays 8 × 10 = 80, and Cherry pays 5 × 10 = 50.
			double win = symbol == "bar" ? 80 : 50;
			Assert.Equal(win, BonusGameTests.Number(screens[1], "WinDisplay \""));
			Assert.StartsWith("scene LobbyLoader", screens[2]);
			Assert.Equal(1990 + win, BonusGameTests.Number(screens[2], "CreditText \""));
		}

		/// <summary>What each reel of the machine's main screen shows.</summary>
		static string[] Reels(string screen)
		{
			// The screen is cut from MainSlot to Background; Substring throws when either one is
			// missing.
			string machine = screen.Substring(screen.IndexOf("    MainSlot\n"));
			machine = machine.Substring(0, machine.IndexOf("    Background"));
			// The split falls at each Reel(Clone) indented eight spaces, so deeper lines stay with
			// their reel; Skip(1) drops the text before the first reel.
			return Regex.Split(machine, "^        Reel\\(Clone\\)\n", RegexOptions.Multiline).Skip(1).ToArray();
		}

		/// <summary>Whether each reel of the machine's main screen shows spinning symbols.</summary>
		static bool[] Spinning(string screen)
		{
			// A reel counts as spinning when any of its symbols shows a _spin image.
			return Reels(screen).Select(reel => Regex.IsMatch(reel, "<symbol_\\w+_spin>")).ToArray();
		}

		static void Edit(string file, string pattern, string replacement)
		{
			// This replaces every match. A pattern that matches nothing leaves the file unchanged,
			// without error.
			File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), pattern, replacement));
		}
	}
}
