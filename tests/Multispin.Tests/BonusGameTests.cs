using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Multispin.Tests
{
	/// <summary>
	/// Each lobby machine's bonus game, from the spin that triggers it back to the machine. The tests run a copy of
	/// the player whose machine is unlocked at level 1 and whose reels hold only BonusRound symbols, so the first
	/// spin (a bet of 10 unless the test bets more, from 2,000 credits) starts the bonus.
	/// </summary>
	public class BonusGameTests
	{
		/// <summary>
		/// The rigged player's credits. Every payout check subtracts the bet from this and adds the
		/// prize.
		/// </summary>
		const double CreditsBeforeTheSpin = 2000;

		[Fact]
		public void DealOrNoDealPaysTheOfferTaken()
		{
			// The banker's offers are the config's prizes (3, 5, 8, 12, 20, 40) times the bet of 10.
			string[] screens = Screens(Rigged("LuckyCherries").Play(ToBonus("LuckyCherries")
				+ "click StartButton\nwait 0.5\nscreen\nclick NoDealButton\nwait 0.5\nscreen\nclick DealButton\nwait 0.5\nscreen\n" + BackToTheMachine));
			Assert.Contains("DealNoDealBonusView", screens[0]);
			Assert.Contains("StartButton [button]", screens[0]);
			Assert.Contains("RangeText \"Offers from 30 to 400\"", screens[0]);
			double[] offers = { 30, 50, 80, 120, 200, 400 };
			// Number takes a regular expression, so the brackets are escaped.
			double refused = Number(screens[1], "DealButton \\[button\\] \"Deal ");
			Assert.Contains(refused, offers);
			Assert.Contains("NoDealButton [button]", screens[1]);
			Assert.Contains("4 offers left", screens[1]);
			double taken = Number(screens[2], "DealButton \\[button\\] \"Deal ");
			Assert.Contains(taken, offers);
			Assert.Contains("HistoryText \"Turned down: " + Credits(refused) + "\"", screens[2]);
			Assert.Contains("3 offers left", screens[2]);
			Assert.Contains("MessageText \"You won " + Credits(taken) + "!\"", screens[3]);
			// Screens 4 and 5 come from BackToTheMachine: the machine, then the lobby.
			AssertPaidBackInTheMachine(screens[4], screens[5], taken);
		}

		[Fact]
		public void MoneyBagsPaysTheBagKept()
		{
			// A bag holds one of the config's prizes (2, 3, 5, 8, 10, 25, 50) times the bet of 10.
			string[] screens = Screens(Rigged("ClassicSevens").Play(ToBonus("ClassicSevens")
				+ "click StartButton\nclick Bag1\nwait 0.5\nscreen\nclick PassButton\nclick Bag5\nwait 0.5\nscreen\nclick TakeButton\nwait 0.5\nscreen\n" + BackToTheMachine));
			Assert.Contains("MoneyBagsBonusView", screens[0]);
			Assert.Contains("MessageText \"Open up to 3 bags", screens[0]);
			Assert.Contains("Bag9 [button] \"?\"", screens[0]);
			double[] prizes = { 2, 3, 5, 8, 10, 25, 50 };
			double first = Number(screens[1], "TakeButton \\[button\\] \"Take ");
			// The bag's value divided by the bet of 10 gives the multiplier shown as "x".
			Assert.Contains(first / 10, prizes);
			// The "\\n" matches a literal backslash-n: the screen dump writes a label's line break
			// that way.
			Assert.Contains("Bag1 \"x" + first / 10 + "\\n" + Credits(first) + "\"", screens[1]);
			Assert.Contains("PassButton [button]", screens[1]);
			double kept = Number(screens[2], "TakeButton \\[button\\] \"Take ");
			Assert.Contains(kept / 10, prizes);
			Assert.Contains("Bag1 \"x" + first / 10 + "\\n" + Credits(first) + "\"", screens[2]);
			Assert.Contains("Bag5 \"x" + kept / 10 + "\\n" + Credits(kept) + "\"", screens[2]);
			Assert.Contains("Bag2 [button] \"?\"", screens[2]);
			Assert.Contains("MessageText \"You won " + Credits(kept) + "!\"", screens[3]);
			AssertPaidBackInTheMachine(screens[4], screens[5], kept);
		}

		[Fact]
		public void HiLoPaysTheRungTheRightGuessesClimbedTo()
		{
			// The ladder is the config's prizes (1, 2, 4, 8, 15, 30) times the bet of 10; a run has at most five right
			// guesses. Each guess is Higher, or Lower on an ace (Higher can't be pressed then).
			string guess = "click HighButton\nclick LowButton\nwait 1.3\nscreen\n";
			// Six guesses are always scripted. With at most five right, the sixth ends the run at
			// the latest, so the screens after it are always 7 and 8.
			string[] screens = Screens(Rigged("GoldRush").Play(ToBonus("GoldRush") + string.Concat(Enumerable.Repeat(guess, 6)) + BackToTheMachine));
			double[] ladder = { 10, 20, 40, 80, 150, 300 };
			Assert.Contains("HiLoBonusView", screens[0]);
			Assert.Matches("(High|Low)Button \\[button\\]", screens[0]);
			for (int i = 0; i < ladder.Length; i++)
			{
				string rung = i + " right: " + Credits(ladder[i]);
				Assert.Contains("Rung" + i + " \"" + (i == 0 ? "> " + rung + " <" : rung) + "\"", screens[0]);
			}

			int card = Card(screens[0]);
			int right = 0;
			bool ended = false;
			for (int i = 1; i <= 6 && !ended; i++)
			{
				int next = Card(screens[i]);
				// On an ace, only Lower is guessed, so a right guess is a lower card. Otherwise
				// Higher is guessed and only a strictly higher card counts; a tie is wrong.
				if (card == 14 ? next < card : next > card)
				{
					right++;
					Assert.Contains("MessageText \"Right! It's ", screens[i]);
					Assert.Contains("Rung" + right + " \"> " + right + " right: ", screens[i]);
				}
				else
				{
					// With no right guesses the run still pays rung 0, which is 10.
					Assert.Contains("MessageText \"You climbed " + right + " rungs and won " + Credits(ladder[right]) + "!\"", screens[i]);
					Assert.Contains("CollectButton [button]", screens[i]);
					ended = true;
				}
				card = next;
			}
			Assert.True(ended, "no wrong guess ended the run");
			AssertPaidBackInTheMachine(screens[7], screens[8], ladder[right]);
		}

		[Fact]
		public void WheelPaysTheSlicesItStopsOn()
		{
			// The slices are the config's prizes times the bet of 10, and a spin again; at most three spins.
			string spin = "click SpinButton\nwait 3.5\nscreen\n";
			// Three spins are always scripted, so the machine and lobby screens stay at 4 and 5
			// even when an earlier spin ends the game.
			string[] screens = Screens(Rigged("DiamondDeluxe").Play(ToBonus("DiamondDeluxe") + spin + spin + spin + BackToTheMachine));
			string[] slices = { "20", "100", "30", "250", "50", "SPIN AGAIN", "40", "500" };
			for (int i = 0; i < slices.Length; i++)
			{
				Assert.Contains("Slice" + (i + 1) + " \"" + slices[i] + "\"", screens[0]);
			}
			Assert.Contains("SpinButton [button] \"Spin\"", screens[0]);

			double total = 0;
			int spins = 0;
			bool ended = false;
			while (!ended)
			{
				Assert.True(spins < 3, "the wheel spun more than three times");
				// screens[0] is the bonus before any spin, so spin n's screen is screens[n].
				string shot = screens[1 + spins++];
				string result = Regex.Match(shot, "ResultText \"([^\"]*)\"").Groups[1].Value;
				if (result == "SPIN AGAIN!")
				{
					Assert.Contains("MessageText \"Spin again!\"", shot);
					Assert.Contains("SpinButton [button]", shot);
				}
				else
				{
					Assert.Contains(result.TrimEnd('!'), slices);
					// Only a prize ends the loop, so total is the one slice that paid; SPIN AGAIN
					// adds nothing.
					total += double.Parse(result.TrimEnd('!').Replace(",", ""), CultureInfo.InvariantCulture);
					ended = true;
				}
			}
			Assert.Contains("MessageText \"You won " + Credits(total) + "!\"", screens[spins]);
			AssertPaidBackInTheMachine(screens[4], screens[5], total);
		}

		[Fact]
		public void PachinkoPaysThePocketsTheBallsFallInto()
		{
			// Five balls; the pockets are the config's prizes (1, 3, 2, 10, 2, 3, 1) times the bet of 10.
			string drop = "click DropButton\nwait 1.2\nscreen\n";
			// WildWest is on the second lobby page.
			string[] screens = Screens(Rigged("WildWest").Play(ToBonus("WildWest", 2) + string.Concat(Enumerable.Repeat(drop, 5)) + BackToTheMachine));
			double[] pockets = { 10, 30, 20, 100, 20, 30, 10 };
			Assert.Contains("PachinkoBonusView", screens[0]);
			Assert.Contains("BallsText \"Balls: 5\"", screens[0]);
			for (int i = 0; i < pockets.Length; i++)
			{
				Assert.Contains("Pocket" + (i + 1) + " \"" + Credits(pockets[i]) + "\"", screens[0]);
			}

			double total = 0;
			for (int ball = 1; ball <= 5; ball++)
			{
				string shot = screens[ball];
				Assert.Contains("BallsText \"Balls: " + (5 - ball) + "\"", shot);
				// The fifth ball's screen shows the final message (checked on screens[5]), not a
				// pocket message.
				if (ball < 5)
				{
					Match landed = Regex.Match(shot, "MessageText \"Pocket (\\d): ([0-9,]+)!\"");
					Assert.True(landed.Success, "no pocket shown:\n" + shot);
					double won = double.Parse(landed.Groups[2].Value.Replace(",", ""), CultureInfo.InvariantCulture);
					Assert.Equal(pockets[int.Parse(landed.Groups[1].Value) - 1], won);
				}
				// Each drop overwrites total, so after the loop it holds the final "Won:" figure.
				total = Number(shot, "TotalText \"Won: ");
			}
			Assert.Contains("MessageText \"You won " + Credits(total) + " credits!\"", screens[5]);
			AssertPaidBackInTheMachine(screens[6], screens[7], total);
		}

		[Fact]
		public void FindAPairPaysThePairFound()
		{
			// Twelve cards, two of each of the config's fruits and prizes (2, 3, 5, 10, 20, 50 times the bet of 10): the
			// seventh card turned makes a pair at the latest.
			string turn = string.Concat(Enumerable.Range(1, 7).Select(i => "click Card" + i + "\n"));
			string[] screens = Screens(Rigged("FruitFrenzy").Play(ToBonus("FruitFrenzy", 2) + turn + "wait 1.5\nscreen\n" + BackToTheMachine));
			Assert.Contains("FindPairBonusView", screens[0]);
			Assert.Contains("Card12 [button] \"?\"", screens[0]);

			// Group 2 is the "(" around a card left face down and shown at the end; group 3 is the
			// fruit and group 4 its prize.
			MatchCollection cards = Regex.Matches(screens[1], "Card(\\d+) \"(\\()?(\\w+)\\\\n([0-9,]+)\\)?\"");
			Assert.Equal(12, cards.Count);
			List<Match> turned = cards.Where(c => !c.Groups[2].Success).ToList();
			Assert.True(turned.Count >= 2 && turned.Count <= 7, turned.Count + " cards turned");
			// The turned cards are exactly Card1 to CardN, in click order, so no click after the
			// pair turned anything.
			Assert.Equal(Enumerable.Range(1, turned.Count).Select(i => i.ToString()), turned.Select(c => c.Groups[1].Value));
			string pair = turned.Last().Groups[3].Value;
			Assert.Equal(2, turned.Count(c => c.Groups[3].Value == pair));
			// All turned cards differ except the pair, so the game ends at the first pair, which
			// is the last card turned.
			Assert.Equal(turned.Count - 1, turned.Select(c => c.Groups[3].Value).Distinct().Count());
			Assert.All(cards.GroupBy(c => c.Groups[3].Value), g => Assert.Equal(2, g.Count()));
			Dictionary<string, double> prizes = new Dictionary<string, double> { { "Cherry", 20 }, { "Lemon", 30 }, { "Orange", 50 }, { "Plum", 100 }, { "Grape", 200 }, { "Melon", 500 } };
			Assert.All(cards, c => Assert.Equal(prizes[c.Groups[3].Value], double.Parse(c.Groups[4].Value.Replace(",", ""), CultureInfo.InvariantCulture)));
			double prize = prizes[pair];
			Assert.Contains("MessageText \"A pair of " + pair + " wins " + Credits(prize) + "!\"", screens[1]);
			AssertPaidBackInTheMachine(screens[2], screens[3], prize);
		}

		/// <summary>
		/// From the lobby page into the machine on a first visit (its help, a progressive machine's bet dialog, where betButton
		/// is clicked, the timed challenge's intro), one spin and into the bonus.
		/// </summary>
		internal static string ToBonus(string machine, int page = 1, string betButton = null)
		{
			// There are page - 1 NextPageButton clicks, so page 1 needs none. The final screen is
			// the bonus view just after the transition.
			return "wait 3\n" + string.Concat(Enumerable.Repeat("click NextPageButton\nwait 1\n", page - 1)) + "click " + machine + "\nwait 2\nclick PlayButton\nwait 1\n"
				+ (betButton != null ? "click " + betButton + "\nwait 1\n" : "") + "click OkButton\nwait 1\n"
				+ "click SpinButton\nwait 8.5\nclick TransitionDialog\nwait 4.5\nscreen\n";
		}

		/// <summary>Collects the bonus: a screen back in the machine, then one of the lobby.</summary>
		internal const string BackToTheMachine = "click CollectButton\nwait 6\nscreen\nclick LobbyButton\nwait 3\nscreen\n";

		internal static void AssertPaidBackInTheMachine(string machine, string lobby, double pay, double bet = 10)
		{
			Assert.StartsWith("scene Slot", machine);
			Assert.DoesNotContain("BonusView", machine);
			Assert.Contains("SpinButton [button]", machine);
			Assert.Equal(pay, Number(machine, "WinDisplay \""));
			Assert.StartsWith("scene LobbyLoader", lobby);
			// Example: a pay of 400 on a bet of 10 leaves 2000 - 10 + 400 = 2390.
			Assert.Equal(CreditsBeforeTheSpin - bet + pay, Number(lobby, "CreditText \""));
		}

		internal static string Credits(double amount)
		{
			// Whole numbers with comma separators regardless of culture, e.g. 1500 becomes
			// "1,500", as the game shows them.
			return amount.ToString("N0", CultureInfo.InvariantCulture);
		}

		static int Card(string screen)
		{
			string card = Regex.Match(screen, "CardText \"(\\w+)\"").Groups[1].Value;
			switch (card)
			{
				// Face cards rank above 10 and the ace is high at 14, so the comparisons above
				// treat the ace as the top card.
				case "J":
					return 11;
				case "Q":
					return 12;
				case "K":
					return 13;
				case "A":
					return 14;
				default:
					return int.Parse(card, CultureInfo.InvariantCulture);
			}
		}

		internal static string[] Screens(string output)
		{
			// Splits before each line that starts with "scene ", so every part keeps its header.
			// Text before the first screen is dropped by the filter.
			return Regex.Split(output, "^(?=scene )", RegexOptions.Multiline).Where(s => s.StartsWith("scene ")).ToArray();
		}

		/// <summary>The number that follows the prefix (a regular expression) on the screen.</summary>
		internal static double Number(string screen, string prefix)
		{
			// Commas are stripped before parsing, so "1,500" reads as 1500.
			Match match = Regex.Match(screen, prefix + "([0-9,]+)");
			Assert.True(match.Success, "no " + prefix + " on the screen:\n" + screen);
			return double.Parse(match.Groups[1].Value.Replace(",", ""), CultureInfo.InvariantCulture);
		}

		/// <summary>A game run from a copy of the player in which the machine is open at level 1 and its reels hold only BonusRound.</summary>
		internal static Game Rigged(string machine, Action<string> edit = null)
		{
			return Game.Rigged(machine, "<Reel Symbols=\"BonusRound\" Weights=\"1\" />", resources =>
			{
				string bundles = Path.Combine(resources, "Bundles.bytes");
				// The replacement is "${1}1", not "$11", which would mean group 11. It keeps the
				// tag up to Level=" and sets the level to 1.
				File.WriteAllText(bundles, Regex.Replace(File.ReadAllText(bundles), "(<Bundle Name=\"" + machine + "\"[^>]* Level=\")\\d+", "${1}1"));
				if (edit != null)
				{
					edit(resources);
				}
			});
		}
	}


	/// <summary>
	/// The bonus games of the third lobby page's machines (TreasureChest, MegaFortune, TripleFortune), and DiamondDeluxe's
	/// progressive pyramid, which a qualifying bet of 30 plays in place of its wheel.
	/// </summary>
	public class OtherBonusGameTests
	{
		[Fact]
		public void PickABoxPaysTheBoxesPicked()
		{
			// Three picks of nine boxes, each one of the config's prizes (1, 2, 3, 5, 10, 25, 50) times the bet of 10.
			string[] screens = BonusGameTests.Screens(BonusGameTests.Rigged("TreasureChest").Play(BonusGameTests.ToBonus("TreasureChest", 3)
				+ "click Box2\nwait 0.5\nscreen\nclick Box4\nclick Box9\nwait 1.5\nscreen\n" + BonusGameTests.BackToTheMachine));
			Assert.Contains("PickRandomBonusView", screens[0]);
			Assert.Contains("MessageText \"Pick 3 boxes!\"", screens[0]);
			Assert.Contains("Box9 [button] \"?\"", screens[0]);
			double[] prizes = { 10, 20, 30, 50, 100, 250, 500 };
			double first = BonusGameTests.Number(screens[1], "Box2 \"");
			Assert.Contains(first, prizes);
			Assert.Contains("MessageText \"" + BonusGameTests.Credits(first) + "! Pick 2 more.\"", screens[1]);
			Assert.Contains("Box1 [button] \"?\"", screens[1]);

			double total = 0;
			foreach (int box in new[] { 2, 4, 9 })
			{
				double prize = BonusGameTests.Number(screens[2], "Box" + box + " \"");
				Assert.Contains(prize, prizes);
				total += prize;
			}
			// The first box picked keeps the value it showed on the earlier screen.
			Assert.Equal(first, BonusGameTests.Number(screens[2], "Box2 \""));
			// Nine boxes less the three picked leaves six, shown in parentheses at the end.
			Assert.Equal(6, Regex.Matches(screens[2], "Box\\d \"\\((" + string.Join("|", prizes) + ")\\)\"").Count);
			Assert.Contains("MessageText \"You won " + BonusGameTests.Credits(total) + " credits!\"", screens[2]);
			BonusGameTests.AssertPaidBackInTheMachine(screens[3], screens[4], total);
		}

		[Fact]
		public void MegaWheelPaysTheSliceItStopsOn()
		{
			// The slices are the config's prizes (5, 10, 15, 20, 25, 50, 75, 100) times the bet of 10.
			string[] screens = BonusGameTests.Screens(BonusGameTests.Rigged("MegaFortune").Play(BonusGameTests.ToBonus("MegaFortune", 3)
				+ "click SpinButton\nwait 3.5\nscreen\n" + BonusGameTests.BackToTheMachine));
			Assert.Contains("MegaWheelBonusView", screens[0]);
			double[] slices = { 50, 100, 150, 200, 250, 500, 750, 1000 };
			for (int i = 0; i < slices.Length; i++)
			{
				Assert.Contains("Slice" + (i + 1) + " \"" + BonusGameTests.Credits(slices[i]) + "\"", screens[0]);
			}
			// The wheel has exactly eight slices.
			Assert.DoesNotContain("Slice9", screens[0]);
			double won = BonusGameTests.Number(screens[1], "ResultText \"");
			Assert.Contains(won, slices);
			Assert.Contains("MessageText \"You won " + BonusGameTests.Credits(won) + "!\"", screens[1]);
			BonusGameTests.AssertPaidBackInTheMachine(screens[2], screens[3], won);
		}

		[Fact]
		public void TripleWheelPaysTheFirstWheelTimesTheOthers()
		{
			// The first wheel's prizes (2, 3, 5, 8, 10, 25) times the bet of 10, times the other two wheels' multipliers.
			string[] screens = BonusGameTests.Screens(BonusGameTests.Rigged("TripleFortune").Play(BonusGameTests.ToBonus("TripleFortune", 3)
				+ "click SpinButton\nwait 3.5\nscreen\n" + BonusGameTests.BackToTheMachine));
			Assert.Contains("TripleWheelBonusView", screens[0]);
			Assert.Matches("Wheel1\n +TextLayer\n +Slice1 \"20\"\n +Slice2 \"30\"\n +Slice3 \"50\"\n +Slice4 \"80\"\n +Slice5 \"100\"\n +Slice6 \"250\"\n", screens[0]);
			Assert.Matches("Wheel2\n +TextLayer\n +Slice1 \"x1\"\n +Slice2 \"x2\"\n +Slice3 \"x3\"\n", screens[0]);
			Assert.Matches("Wheel3\n +TextLayer\n +Slice1 \"x1\"\n +Slice2 \"x2\"\n +Slice3 \"x5\"\n", screens[0]);
			double won = BonusGameTests.Number(screens[1], "ResultText \"");
			// Any product of the three wheels can pay, e.g. 250 × 3 × 5 = 3750.
			Assert.Contains(won, from first in new double[] { 20, 30, 50, 80, 100, 250 } from second in new double[] { 1, 2, 3 } from third in new double[] { 1, 2, 5 } select first * second * third);
			Assert.Contains("MessageText \"You won " + BonusGameTests.Credits(won) + "!\"", screens[1]);
			BonusGameTests.AssertPaidBackInTheMachine(screens[2], screens[3], won);
		}

		[Fact]
		public void PyramidOnAQualifyingBetPaysDiamondDeluxesJackpotAtTheTopWhichStartsAgain()
		{
			// Four rows, the top one of DiamondDeluxe's jackpots; here UP tiles weigh so much that every climb reaches the top.
			Game game = BonusGameTests.Rigged("DiamondDeluxe", resources =>
			{
				string config = Path.Combine(resources, "DiamondDeluxe.xml");
				// Every MoveUp tile's weight is raised to 1000000, so each pick in the script is
				// UP until the top row.
				File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "Weight=\"\\d+\" Resource=\"MoveUp\"", "Weight=\"1000000\" Resource=\"MoveUp\""));
			});
			string climb = string.Concat(Enumerable.Range(1, 4).Select(row => "click Row" + row + "Tile1\nwait 0.5\nscreen\n"));
			// BetButton3 on the progressive bet dialog is the qualifying bet of 30, which swaps
			// the wheel for the pyramid.
			string[] screens = BonusGameTests.Screens(game.Play(BonusGameTests.ToBonus("DiamondDeluxe", 1, "BetButton3") + climb + "wait 1\nscreen\n" + BonusGameTests.BackToTheMachine));
			Assert.Matches("Progressive\n +TitleText \"PYRAMID PROGRESSIVE\"", screens[0]);
			Assert.Contains("Row1Tile5 [button] \"?\"", screens[0]);
			Assert.Contains("Row4Tile2 \"JACKPOT\"", screens[0]);
			for (int row = 1; row < 4; row++)
			{
				Assert.Contains("Row" + row + "Tile1 \"UP\"", screens[row]);
				Assert.Contains("MessageText \"Up you go! Pick a tile in row " + (row + 1) + ".\"", screens[row]);
				Assert.Contains("Row" + (row + 1) + "Tile1 [button]", screens[row]);
			}

			Match jackpot = Regex.Match(screens[4], "Row4Tile1 \"(MINI|MAJOR|GRAND) JACKPOT\"");
			Assert.True(jackpot.Success, "no jackpot at the top:\n" + screens[4]);
			string name = jackpot.Groups[1].Value;
			double start = new Dictionary<string, double> { { "MINI", 1000 }, { "MAJOR", 5000 }, { "GRAND", 20000 } }[name];
			double won = BonusGameTests.Number(screens[5], "MessageText \"" + name + " JACKPOT! You won ");
			// The pay exceeds the jackpot's starting value, so the jackpot grew before it was won.
			Assert.True(won > start, "the jackpot did not grow: " + won);
			BonusGameTests.AssertPaidBackInTheMachine(screens[6], screens[7], won, 30);
			// The jackpot's display name becomes the object name, e.g. MAJOR becomes
			// "MajorJackpot".
			double again = BonusGameTests.Number(screens[6], name[0] + name.Substring(1).ToLowerInvariant() + "Jackpot \"");
			// After paying, the jackpot starts again: at least its starting value but below what
			// was just won.
			Assert.InRange(again, start, won - 1);
		}
	}
}
