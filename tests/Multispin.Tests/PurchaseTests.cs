/*
 * Drives the store through scripted sessions and checks the screen dumps for several cases: the
 * package list opened from the lobby and from a machine, a purchase that goes unpaid, and the
 * out-of-credits offer that links to the store. For that last case the save files are edited
 * between runs. A paid purchase runs in the InProcess collection, where IAP.PayNextPurchaseForTest
 * can be called between two Play calls on the same game. The analytics log is then checked
 * alongside the screens.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Multispin.Tests
{
	public class PurchaseTests
	{
		/// <summary>
		/// This is public so that PaidPurchaseTests reuses it: it collects the start reward and
		/// closes the sale popup to reach the lobby.
		/// </summary>
		public const string ToLobby = "wait 8\nclick CollectButton\nwait 6\nclick SaleCloseButton\nwait 1\n";
		const string ToMachine = "click ClassicSevens\nwait 8\nclick PlayButton\nwait 4\nclick OkButton\nwait 1\n";

		[Fact]
		public void StoreOpensFromTheLobbyAndAMachineAndListsThePackages()
		{
			string screen = new Game().Play(ToLobby + "click PurchaseButtonLong\nwait 2\nscreen\nclick PurchaseCloseButton\nwait 1\n"
				+ ToMachine + "click AddCreditesButton\nwait 2\nscreen\n");
			// The first scene of the machine splits the output: the store seen from the lobby
			// comes before it and the store seen in the machine after it. Each part must list the
			// same package.
			int inMachine = screen.IndexOf("scene Slot");
			Assert.True(inMachine > 0, screen);
			foreach (string store in new[] { screen.Substring(0, inMachine), screen.Substring(inMachine) })
			{
				Assert.Contains("VIPPurchaseDialog(Clone)", store);
				Assert.Contains("PurchaseButton3 [button]", store);
				// The sale's +50% turns the 25,000 base into 37,500.
				Assert.Contains("Base \"25,000\"", store);
				Assert.Contains("Final \"37,500\"", store);
				Assert.Contains("Cost \"$19.99\"", store);
				Assert.Contains("VIPTierText \"VIP TIER: Bronze\"", store);
				Assert.Contains("VIPPointsText \"+500 VIP POINTS\"", store);
				Assert.Contains("SaleBonusText \"SALE! +50% CREDITS\"", store);
			}
		}

		[Fact]
		public void UnpaidPurchaseShowsTheFailedMessageAndKeepsTheCredits()
		{
			string screen = new Game().Play(ToLobby + "click PurchaseButtonLong\nwait 2\nclick PurchaseButton2\nclick PurchaseBuyButton\nwait 3\nscreen\n"
				+ "click MessageCloseButton\nclick PurchaseCloseButton\nwait 1\nscreen\n");
			// The last lobby scene is the dump taken after the store closes, so the failure
			// message must appear before it.
			int closed = screen.LastIndexOf("scene LobbyLoader");
			Assert.Contains("We were unable to process your order", screen.Substring(0, closed));
			Assert.DoesNotContain("VIPPurchaseDialog", screen.Substring(closed));
			// An unpaid order leaves the starting 2,500 credits and 0 VIP points untouched.
			Assert.Contains("CreditText \"2,500\"", screen.Substring(closed));
			Assert.Contains("PointsText \"0 VIP POINTS\"", screen.Substring(closed));
		}

		[Fact]
		public void OutOfCreditsDialogOffersItsPackagesAndOpensTheStore()
		{
			Game game = new Game();
			// The first run only creates the save files; setting their Credits to 20 makes the
			// next run's max-bet spin open the out-of-credits dialog.
			game.Play("wait 8\nclick CollectButton\nwait 3\nquit\n");
			foreach (string save in Directory.GetFiles(game.DataFolder, "User*.dat"))
			{
				// This replaces every Credits field in each User*.dat file the first run wrote.
				File.WriteAllText(save, Regex.Replace(File.ReadAllText(save), "\"Credits\":[0-9.]+", "\"Credits\":20.0"));
			}
			string screen = game.Play("wait 3\n" + ToMachine + "click BetMaxButton\nclick SpinButton\nwait 2\nscreen\n"
				+ "click SeeMoreButton\nwait 2\nclick SaleCloseButton\nwait 1\nscreen\n"
				+ "click PurchaseCloseButton\nwait 1\nclick SpinButton\nwait 2\nclick Slot1Button\nwait 3\nclick MessageCloseButton\nwait 1\nscreen\n");
			// bought is the slot scene dumped after the package buy, and seeMore is the slot scene
			// before it, dumped after See More; the text before seeMore holds the dialog.
			int bought = screen.LastIndexOf("scene Slot");
			int seeMore = screen.LastIndexOf("scene Slot", bought - 1);
			string dialog = screen.Substring(0, seeMore);
			Assert.Contains("OutOfCreditsDialogV2(Clone)", dialog);
			Assert.Contains("Slot1Button [button]\n          PriceText \"$9.99\"", dialog);
			Assert.Contains("Slot1Text \"11,000\"", dialog);
			Assert.Contains("Slot2Button [button]\n          PriceText \"$4.99\"", dialog);
			Assert.Contains("Slot2Text \"5,000\"", dialog);
			Assert.Contains("CreditDisplay \"20\"", dialog);
			// Between the two dumps the dialog is gone and the store is open.
			Assert.DoesNotContain("OutOfCreditsDialogV2", screen.Substring(seeMore, bought - seeMore));
			Assert.Contains("VIPPurchaseDialog(Clone)", screen.Substring(seeMore, bought - seeMore));

			// buying the offer's first package (not on the store's page while the sale runs): the store keeps it selected
			string store = screen.Substring(bought);
			Assert.Single(Regex.Matches(store, "buy_check_yes"));
			// This checks that the bought offer package shows with its check mark and no sale
			// bonus (11,000 base and final).
			Assert.Matches("Checkbox <buy_check_yes>\n +Base \"11,000\"\n +Final \"11,000\"\n +Cost \"\\$9.99\"", store);
			Assert.Contains("VIPPointsText \"+1,000 VIP POINTS\"", store);
		}
	}

	/// <summary>
	/// Sharing the InProcess collection keeps this test from running in parallel with the other
	/// tests that drive the in-process game.
	/// </summary>
	[Collection(InProcess.Collection)]
	public class PaidPurchaseTests
	{
		[Fact]
		public void PaidPurchaseGrantsCreditsAndVIPPointsOnceAndRaisesTheTier()
		{
			string screen;
			string log;
			using (InProcess game = new InProcess())
			{
				game.Play(PurchaseTests.ToLobby + "click PurchaseButtonLong\nwait 2\nclick PurchaseButton3\n");
				// The call is made between the two Play calls so that the purchase started by the
				// next PurchaseBuyButton click is the one paid.
				IAP.PayNextPurchaseForTest();
				screen = game.Play("click PurchaseBuyButton\nwait 4\nscreen\nclick CelebrationCloseButton\nwait 1\nclick CloseButton\nwait 3\nscreen\n");
				log = game.Log;
			}
			int closed = screen.LastIndexOf("scene LobbyLoader");
			string celebration = screen.Substring(0, closed);
			Assert.Contains("CreditsText \"+37,500\"", celebration);
			Assert.Contains("VIPText \"+2,000 VIP\"", celebration);
			Assert.Contains("VIPTierUpText \"YOU ARE NOW A SILVER VIP!\"", celebration);
			Assert.Contains("VIPBonusText \"+10% VIP BONUS CREDITS\"", celebration);
			// The starting 2,500 plus the 37,500 bought gives 40,000.
			Assert.Contains("CreditText \"40,000\"", screen.Substring(closed));
			Assert.Contains("TierText \"SILVER\"", screen.Substring(closed));
			Assert.Contains("PointsText \"2,000 VIP POINTS\"", screen.Substring(closed));
			// A single match of each event shows that the purchase was reported once.
			Assert.Single(Regex.Matches(log, "event buyPagePurchaseSuccess \\{packageID=mts_com.example.multispin.sale20, credits=37500,"));
			Assert.Single(Regex.Matches(log, "event purchase \\{.*purchaseAmount=37500, purchasePrice=1999,"));
		}
	}
}
