/*
 * Drives rigged copies of the player through scripted clicks and waits, then checks the printed
 * screens for three machine features: the double-or-nothing gamble after a win, a progressive
 * machine's jackpot qualification, and a high-roller machine's trials dialog. Each test builds a
 * single command script and gets back the list of screens it printed. That list is indexed in the
 * order of the script's screen commands, so adding or removing a screen command shifts every later
 * index.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Multispin.Tests
{
	/// <summary>Double or nothing after a win, a progressive machine's jackpots and a high-roller machine's trials.</summary>
	public class DoubleProgressiveHighRollerTests
	{
		[Fact]
		public void DoubleOrNothingDoublesOrQuadruplesARightGuessLosesAWrongOneAndKeepsATakenWin()
		{
			// Reels of cherries only: every spin of 10 wins 250. The first win is taken, the second bet on red, then hearts;
			// the lobby shows the credits: 2,000 less two bets, plus the first win and what the second became.
			Game game = BonusGameTests.Rigged("ClassicSevens", resources =>
			{
				string config = Path.Combine(resources, "ClassicSevens.xml");
				// Swapping the BonusRound reel for a Cherry reel removes the bonus game and gives
				// the fixed 250 win the assertions rely on; if the text is not found, Replace
				// changes nothing and the shipped reels stay.
				File.WriteAllText(config, File.ReadAllText(config).Replace("<Reel Symbols=\"BonusRound\"", "<Reel Symbols=\"Cherry\""));
			});
			string toDouble = "click SpinButton\nwait 3\nscreen\nclick DoubleOrNothingButton\nwait 3.5\nscreen\n";
			string back = "click CollectButton\nwait 3.5\nscreen\n";
			// Screens follow the script: 0 after the first spin, 1 in the gamble, 2 after taking,
			// 3 back on the machine, 4 and 5 for the second win, 6 after the red bet, 7 after the
			// hearts bet, 8 back on the machine and 9 in the lobby.
			string[] screens = BonusGameTests.Screens(game.Play("wait 3\nclick ClassicSevens\nwait 2\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\n"
				+ toDouble + "click TakeButton\nwait 0.5\nscreen\n" + back
				+ toDouble + "click RedButton\nwait 1.5\nscreen\nclick HeartButton\nwait 1.5\nscreen\nclick TakeButton\nwait 0.5\n" + back + "click LobbyButton\nwait 3\nscreen\n"));
			Assert.Contains("DoubleOrNothingButton [button]", screens[0]);
			Assert.Contains("TakeButton [button] \"Take 250\"", screens[1]);
			Assert.Contains("DoubleText \"Colour pays 500\"", screens[1]);
			Assert.Contains("QuadText \"Suit pays 1,000\"", screens[1]);
			Assert.Contains("MessageText \"You take 250!\"", screens[2]);
			Assert.Contains("WinDisplay \"250\"", screens[3]);
			Assert.Contains("SpinButton [button]", screens[3]);
			Assert.DoesNotContain("DoubleOrNothingView", screens[3]);

			double winnings = 250;
			// Replays the two gambles from the drawn card; the loop stops once a bet is lost,
			// since a lost win leaves nothing for the hearts bet to check.
			for (int bet = 0; bet < 2 && winnings > 0; bet++)
			{
				string shot = screens[6 + bet];
				string card = Regex.Match(shot, "CardText \"(\\w+)\"").Groups[1].Value;
				// The first bet is on red, won by Hearts or Diamonds; the second is on hearts
				// alone. Red right doubles 250 to 500, then hearts right quadruples 500 to 2,000.
				bool right = bet == 0 ? card == "Hearts" || card == "Diamonds" : card == "Hearts";
				winnings = right ? winnings * (bet == 0 ? 2 : 4) : 0;
				Assert.Contains("WinningsText \"Winnings: " + BonusGameTests.Credits(winnings) + "\"", shot);
				Assert.Contains(right ? "MessageText \"Bet again, or take your winnings!\"" : "MessageText \"You lost your winnings!\"", shot);
			}
			Assert.Contains("SpinButton [button]", screens[8]);
			Assert.DoesNotContain("DoubleOrNothingView", screens[8]);
			// Two bets of 10 leave 1,990, and the taken 250 makes 2,230; with both gambles won the
			// lobby shows 2,230 + 2,000 = 4,230, and with either lost it shows 2,230.
			Assert.Contains("CreditText \"" + BonusGameTests.Credits(2230 + winnings) + "\"", screens[9]);
		}

		[Fact]
		public void AQualifyingBetOnAProgressiveMachineShowsGrowingJackpotsAndALowerOneTheMinimum()
		{
			// DiamondDeluxe's jackpots qualify at a bet of 30; here its Mini jackpot is won elsewhere every 3 seconds.
			Game game = BonusGameTests.Rigged("DiamondDeluxe", resources =>
			{
				string tables = Path.Combine(resources, "Game.xml");
				// ${1} keeps the captured text up to ResetMinutes=" and replaces only its number:
				// 0.05 minutes is the 3 seconds the test waits between screens 1 and 2.
				File.WriteAllText(tables, Regex.Replace(File.ReadAllText(tables), "(Name=\"MiniJackpot\"[^>]*ResetMinutes=\")[0-9.]+", "${1}0.05"));
			});
			string[] screens = BonusGameTests.Screens(game.Play("wait 3\nclick DiamondDeluxe\nwait 2\nclick PlayButton\nwait 1\nscreen\n"
				+ "click BetButton3\nwait 1\nscreen\nwait 3\nscreen\nclick BetSubtractButton\nwait 1\nscreen\n"));
			Assert.Contains("Description \"Bet 30 or more to qualify for the jackpot!\"", screens[0]);
			// The four bet buttons, checked in order as BetButton1 to BetButton4; BetButton3 is
			// the qualifying 30.
			string[] bets = { "10", "20", "30", "50" };
			for (int i = 0; i < bets.Length; i++)
			{
				Assert.Matches("BetButton" + (i + 1) + " \\[button\\]\n +Text \"" + bets[i] + "\"", screens[0]);
			}

			Assert.DoesNotContain("ProgressiveBetDialog", screens[1]);
			Assert.Contains("BetDisplay \"30\"", screens[1]);
			Assert.Contains("GreenProgressiveToaster \"YOU QUALIFY FOR THE JACKPOTS!\"", screens[1]);
			// Three seconds at a qualifying bet must raise the Grand jackpot by at least 40, and
			// the Major by any amount.
			Assert.True(BonusGameTests.Number(screens[2], "GrandJackpot \"") >= BonusGameTests.Number(screens[1], "GrandJackpot \"") + 40);
			Assert.True(BonusGameTests.Number(screens[2], "MajorJackpot \"") > BonusGameTests.Number(screens[1], "MajorJackpot \""));
			// The Mini win can land on any screen after the bet, so the check passes if any of
			// them holds it.
			Assert.Contains(screens.Skip(1), s => Regex.IsMatch(s, "TitleText \"\\w+ \\w\\. just won the Mini Jackpot: 1,003!\""));

			// One step down from 30 is 20, below the minimum, so the green notice gives way to the
			// red one with the minimum bet.
			Assert.Contains("BetDisplay \"20\"", screens[3]);
			Assert.DoesNotContain("GreenProgressiveToaster", screens[3]);
			Assert.Matches("RedProgressiveToaster \"RAISE YOUR BET TO QUALIFY FOR THE JACKPOTS!\"\n +BetText \"Min Bet: 30\"", screens[3]);
		}

		[Fact]
		public void AHighRollerMachineOpensItsTrialsAndFromThemTheirInfoTheRulesAndThePlay()
		{
			// Clicking the machine itself, without PlayButton, opens its trials; the screens are
			// the trials, the first trial's info, a locked trial, the rules, the trials again and
			// the machine.
			string[] screens = BonusGameTests.Screens(BonusGameTests.Rigged("LuckyCherries").Play("wait 3\nclick LuckyCherries\nwait 3\nscreen\n"
				+ "click TrialButton\nwait 0.5\nscreen\nclick OkButton\nclick TrialButton 3\nwait 0.5\nscreen\nclick LockedOkButton\n"
				+ "click RulesButton\nwait 1\nscreen\nclick CloseButton\nwait 1\nscreen\nclick PlayButton\nwait 1\nscreen\n"));
			string trials = screens[0];
			Assert.Contains("TitleText \"HIGH ROLLER TRIALS\"", trials);
			Assert.Contains("RewardText \"Complete every tier 1 trial to win 10,000 credits!\"", trials);
			// The tier 1 trial is open with 0/25 progress, and the tier 2 trial listed after it is
			// locked.
			Assert.Matches("TrialButton \\[button\\]\n +Icon <achievement_star_dark>\n +Title \"Tier 1: High Spinner\"\n +Status \"0/25\"", trials);
			Assert.Matches("TrialButton \\[button\\]\n +Icon <achievement_lock>\n +Title \"Tier 2: Reel Veteran\"\n +Status \"LOCKED\"", trials);
			Assert.DoesNotContain("SpinButton", trials);

			Assert.Contains("TitleText \"High Spinner\"", screens[1]);
			Assert.Contains("DescriptionText \"Spin 25 times on Classic Sevens\"", screens[1]);
			Assert.Contains("RewardText \"Reward: 2,500 Credits\"", screens[1]);
			Assert.Contains("LockedText \"Complete the current open trials to unlock more and gain rewards!\"", screens[2]);
			// A locked trial shows the locked notice instead of any trial info.
			Assert.DoesNotContain("AchievementInfo", screens[2]);

			Assert.Contains("LoadingPanel", screens[3]);
			Assert.Contains("TitleText \"LuckyCherries\"", screens[3]);
			Assert.Contains("TitleText \"HIGH ROLLER TRIALS\"", screens[4]);
			Assert.DoesNotContain("LoadingPanel", screens[4]);

			// Play closes the trials dialog and opens the machine with its high-roller reel
			// background.
			Assert.DoesNotContain("AchievementDialog", screens[5]);
			Assert.Contains("SpinButton [button]", screens[5]);
			Assert.Contains("AchievementButton [button]", screens[5]);
			Assert.Contains("MachineHUD <ui_highroller_reel_bg>", screens[5]);
		}
	}
}
