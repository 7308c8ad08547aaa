using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using Facebook.Unity;
using Multispin.Player;
using Parse;
using UnityEngine;
using Xunit;

namespace Multispin.Tests
{
	/// <summary>Tests that run the game in this process share its static state, so they never run side by side.</summary>
	[CollectionDefinition(InProcess.Collection)]
	public class InProcessCollection
	{
	}

	public class SocialTests
	{
		public const string ToLobby = "wait 8\nclick CollectButton\nwait 6\nclick SaleCloseButton\nwait 1\n";
		public const string LogIn = "click FacebookLoginButton\nwait 1\nclick FBLoginButton\nwait 5\n";
		// the hourly bonus collected (and the quest it completes): the rate button shows beside its timer
		const string ToRateButton = "wait 3\nclick DailyBonusButton\nwait 3\nclick CollectButton\nwait 5\n";
		const string ToMachineAndBack = "click ClassicSevens\nwait 8\nclick PlayButton\nwait 4\nclick OkButton\nwait 1\nclick LobbyButton\nwait 6\n";

		[Fact]
		public void LoggingInGrantsTheSignUpCreditsOnce()
		{
			Game game = new Game();
			// The run ends with quit so the player is saved. The second run then starts from that
			// save.
			string first = game.Play(ToLobby + LogIn + "screen\nquit\n");
			Assert.Contains("CreditText \"3,500\"", first);
			Assert.Contains("FacebookGiftsButton [button]", first);
			Assert.Contains("Saved user EXP to Parse", game.Log);

			string second = game.Play("wait 6\nscreen\n");
			Assert.Contains("Facebook: logged in as Local Player", game.Log);
			Assert.Contains("FacebookGiftsButton [button]", second);
			// The credits are still 3,500 after the second start, so the sign-up grant was not
			// paid again.
			Assert.Contains("CreditText \"3,500\"", second);
		}

		[Fact]
		public void RateButtonOfTheLobbyAsksForStarsWhenTheConditionsHoldThenTheRewardedReviewOnceOrTheFeedback()
		{
			Game game = SessionDaysToRate();
			string five = game.Play(ToRateButton + "screen\nclick RateAppPostBonusUI\nwait 1\nscreen\nclick RateStar5\nclick RateSubmitButton\nwait 1\nscreen\nclick ReviewAcceptButton\nwait 1\n");
			// The text before the first "scene LobbyLoader" lands in [0], so the screens start at
			// [1].
			string[] screens = five.Split(new[] { "scene LobbyLoader" }, StringSplitOptions.None);
			// The rate button must be followed by its timer text in mm:ss form.
			Assert.Matches("RateAppPostBonusUI \\[button\\]\n +Text \"\\d\\d:\\d\\d\"", screens[1]);
			Assert.Contains("RateStar5 [button]", screens[2]);
			Assert.Contains("ReviewAcceptButton [button]", screens[3]);
			Assert.Contains("OpenURL: market://details?id=com.example.multispin", game.Log);

			// played on three more days, a week after: the review paid for this version, the button stays away
			EditSave(game.DataFolder, user => { user["Resources"]["RatingSessionDays"]["Count"] = 3.0; user["Dates"]["LastRatingDate"] = "2020-01-01T00:00:00+00:00"; });
			string again = game.Play("wait 3\nscreen\n");
			Assert.DoesNotContain("RateAppPostBonusUI", again);
			// the stars' 1,000 and the review's 2,000
			Assert.Equal(BonusGameTests.Number(screens[1], "CreditText \"") + 3000, BonusGameTests.Number(again, "CreditText \""));

			game = SessionDaysToRate();
			string three = game.Play(ToRateButton + "click RateAppPostBonusUI\nwait 1\nclick RateStar3\nclick RateSubmitButton\nwait 1\nscreen\nclick FeedbackEmailButton\nwait 1\n");
			Assert.Contains("FeedbackEmailButton [button]", three);
			Assert.DoesNotContain("ReviewAcceptButton", three);
			Assert.Contains("OpenURL: mailto:support@slotstudio.example?subject=In%20Game%20Support%20Request%20-%20RateApp", game.Log);
		}

		[Fact]
		public void MachineSurveyRecordsTheRatingAndPaysOnce()
		{
			Game game = new Game();
			game.Play(ToLobby + "quit\n");
			// The machine already has 101 spins before the survey.
			EditSave(game.DataFolder, user => user["Resources"]["ClassicSevens_SpinCount"] = new JsonObject { { "Name", "ClassicSevens_SpinCount" }, { "Count", 101.0 } });
			JsonNode config = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config.txt")));
			config["FileVersion"] = 100;
			config["Experiments"].AsArray().Add(new JsonObject { { "Name", "NPSSurvey" }, { "Type", "Fixed" }, { "Value", 1 } });
			// The game reads this copy from its data folder with the NPSSurvey experiment fixed
			// on.
			File.WriteAllText(Path.Combine(game.DataFolder, "Config.txt"), config.ToJsonString());

			string screen = game.Play("wait 3\n" + ToMachineAndBack + "screen\nclick NPSRating4\nclick NPSSubmitButton\nwait 6\n" + ToMachineAndBack + "screen\n");
			string[] screens = screen.Split(new[] { "scene LobbyLoader" }, StringSplitOptions.None);
			Assert.Contains("NPSRating5 [button]", screens[1]);
			Assert.Contains("rateMachineDialogCompleted {rating=4, machine=ClassicSevens, spinsPriorToReview=101", game.Log);
			// Once the survey is answered, it does not come back on the next visit.
			Assert.DoesNotContain("NPSDialog", screens[2]);
			Assert.Contains("CreditText \"5,500\"", screens[2]);
		}

		[Fact]
		public void SupportButtonOfTheMenuComposesTheSupportMailWithThePlayersDetails()
		{
			Game game = new Game();
			game.Play(ToLobby + "click MenuButton\nwait 1\nclick SupportButton\nwait 1\nclick OkButton\nwait 1\n");
			string userId = JsonNode.Parse(File.ReadAllText(Directory.GetFiles(game.DataFolder, "User*.dat").First()))["UserID"].GetValue<string>();
			// The player's id must appear both in the subject and in the body.
			Assert.Matches("OpenURL: mailto:support@slotstudio.example\\?subject=In%20Game%20Support%20Request%20-%20Menu%20-%20" + userId + "&body=.*" + userId, game.Log);
		}

		[Fact]
		public void DecliningOffersTheEmailFormWhichPaysAValidAddressOnce()
		{
			Game game = new Game();
			// Three submits are made: an empty address, one with no domain dot, then a valid one.
			// Reopening the login and closing it afterwards must not bring the form back.
			string screen = game.Play(ToLobby + "click FacebookLoginButton\nwait 1\nclick FBLoginCloseButton\nwait 1\nscreen\n"
				+ "type EmailInputBox\nclick EmailSubmitButton\nwait 1\nscreen\n"
				+ "type EmailInputBox player@example\nclick EmailSubmitButton\nwait 1\nscreen\n"
				+ "type EmailInputBox player@example.com\nclick EmailSubmitButton\nwait 5\nscreen\nclick FacebookLoginButton\nwait 1\nclick FBLoginCloseButton\nwait 1\nscreen\n");
			string[] screens = screen.Split(new[] { "scene LobbyLoader" }, StringSplitOptions.None);
			Assert.Contains("EmailRequest(Clone)", screens[1]);
			foreach (string refused in new[] { screens[2], screens[3] })
			{
				Assert.Contains("EmailRequest(Clone)", refused);
				Assert.Contains("<ui_button_chrome_gray>", refused);
				// A refused address pays nothing, so the credits stay at 2,500.
				Assert.Contains("CreditText \"2,500\"", refused);
			}
			foreach (string paid in new[] { screens[4], screens[5] })
			{
				Assert.DoesNotContain("EmailRequest", paid);
				// The valid address pays 1,000 once, and the second look still shows 3,500.
				Assert.Contains("CreditText \"3,500\"", paid);
			}
			Assert.Contains("emailRequestSubmit {email=player@example.com", game.Log);
		}

		/// <summary>A player who played on three days, as the rate-the-app dialog asks.</summary>
		static Game SessionDaysToRate()
		{
			Game game = new Game();
			game.Play(ToLobby + "quit\n");
			EditSave(game.DataFolder, user => user["Resources"]["RatingSessionDays"]["Count"] = 3.0);
			return game;
		}

		/// <summary>Changes every save of the player in that data folder, keeping which is the newest.</summary>
		public static void EditSave(string dataFolder, Action<JsonNode> edit)
		{
			foreach (string save in Directory.GetFiles(dataFolder, "User*.dat"))
			{
				JsonNode user = JsonNode.Parse(File.ReadAllText(save));
				// The rewrite would make every save equally new. Restoring the write time keeps
				// the order that picks the newest save.
				DateTime written = File.GetLastWriteTimeUtc(save);
				edit(user);
				File.WriteAllText(save, user.ToJsonString());
				File.SetLastWriteTimeUtc(save, written);
			}
		}
	}

	/// <summary>The social jobs that need a friend or a gift sent to the player: the test does those in the game's process.</summary>
	[Collection(InProcess.Collection)]
	public class SocialInProcessTests
	{
		const string ToLobby = SocialTests.ToLobby;
		const string LogIn = SocialTests.LogIn;

		[Fact]
		public void LoggingInOnAnotherDeviceTakesTheLevelAndExpFromParse()
		{
			string device1 = StartedPlayer();
			// Device 1, as a Facebook user with this exp, sends it to Parse. Device 2 starts with
			// no exp and must take it from there.
			SocialTests.EditSave(device1, user => { user["IsFBUser"] = true; user["Exp"] = 1000.0; });
			using (InProcess game = new InProcess(device1))
			{
				game.Play("wait 4\n");
				Assert.Contains("Saved user EXP to Parse", game.Log);
			}

			string device2 = StartedPlayer();
			SocialTests.EditSave(device2, user => user["IsFBUser"] = true);
			using (InProcess game = new InProcess(device2))
			{
				string screen = game.Play("wait 4\nscreen\n");
				// The search starts at LevelView so that the LevelText matched is the level view's
				// own.
				Assert.Contains("LevelText \"Level 5\"", screen.Substring(screen.IndexOf("LevelView")));
			}
		}

		[Fact]
		public void GiftInboxPaysAndRemovesTheGiftsAndRocketsDailyGiftOnce()
		{
			using (InProcess game = new InProcess())
			{
				game.Play(ToLobby + LogIn);
				OpenGraphGift gift = PlatformConstants.GetConfig<FacebookGiftConfig>().Gifts[0];
				// A gift is sent to the player's own user id so the inbox has a Facebook gift
				// beside the rocket gift.
				FacebookManager.Instance.SendGift(gift.ObjectId, gift.Message, new[] { AccessToken.CurrentAccessToken.UserId }, gift.Title, gift.Data);
				string inbox = game.Play("click FacebookGiftsButton\nwait 2\nscreen\nclick SendGiftsToggle\nclick AcceptAllButton\nwait 6\nscreen\nclick GiftsCloseButton\nwait 1\nclick FacebookGiftsButton\nwait 2\nscreen\n");

				string[] screens = inbox.Split(new[] { "scene LobbyLoader" }, StringSplitOptions.None);
				Assert.Contains("RocketGiftCell(Clone)", screens[1]);
				Assert.Contains("FBGiftCell(Clone)", screens[1]);
				Assert.Contains("TotalReward \"200\"", screens[1]);
				// 3,500 + the 200 paid = 3,700.
				Assert.Contains("CreditText \"3,700\"", screens[2]);
				Assert.Matches("Facebook: app request [0-9]+ deleted", game.Log);
				Assert.DoesNotContain("GiftCell", screens[3]);
				Assert.Contains("Mfs", screens[3]);
				Assert.Contains("CreditText \"3,700\"", screens[3]);

				// a gift that came since is deleted with all the requests held
				FacebookManager.Instance.SendGift(gift.ObjectId, gift.Message, new[] { AccessToken.CurrentAccessToken.UserId }, gift.Title, gift.Data);
				// The requests are loaded first so that DeleteAllRequests has them. The waits let
				// each callback run.
				FacebookManager.Instance.GetRequests(requests => { }, false);
				game.Play("wait 1\n");
				FacebookManager.Instance.DeleteAllRequests();
				game.Play("wait 1\n");
				// One deletion comes from accepting all and one from the new gift.
				Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(game.Log, "Facebook: app request [0-9]+ deleted").Count);
			}
		}

		[Fact]
		public void ServerCallsThatFailOrTimeOutAnswerTheirCallerOnce()
		{
			using (InProcess game = new InProcess())
			{
				game.Play("wait 3\n");
				// not logged in to Facebook: the fan page is not liked
				bool? liked = null;
				UserManager.Instance.CheckLike((granted, credits) => liked = granted);
				// Assert.False fails on null, so the answer must already have come back as false.
				Assert.False(liked);

				// a cloud function the server answers after the request's timeout fails once
				int failures = 0;
				object server = typeof(ParseCloud).GetField("store", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
				// The lock is held for six seconds so the answer comes only after the request's
				// timeout. The wait after release lets the late answer arrive, and it must not
				// count a second failure.
				lock (server)
				{
					PersistedLogicManager.Instance.RequestManager.SendRequest("getPushData", new Dictionary<string, object>(), answer => { }, status => failures++);
					game.Play("wait 6\n");
				}
				game.Play("wait 1\n");
				Assert.Equal(1, failures);

				// logged in, with no BelveTec server and then a token that ran out: the loads answer with no user
				FB.LogInWithReadPermissions(new List<string> { "email" }, result => { });
				List<string> answers = new List<string>();
				new BelveTecPersistence().LoadUser(user => answers.Add("BelveTec " + (user == null)));
				game.Play("wait 1\n");
				// The token expired a day ago, so the Parse load meets a token that ran out.
				Set(AccessToken.CurrentAccessToken, "ExpirationTime", DateTime.UtcNow.AddDays(-1));
				new ParsePersistence().LoadUser(user => answers.Add("Parse " + (user == null)));
				game.Play("wait 1\n");
				Assert.Equal(new[] { "BelveTec True", "Parse True" }, answers);
			}
		}

		[Fact]
		public void FriendPickerSendsGiftsToFriendsWhoPlayAndInvitesToOthers()
		{
			using (InProcess game = new InProcess())
			{
				game.Play(ToLobby + LogIn);
				GiveFriends(new[] { Friend("friend-1", "Ann Player"), Friend("friend-2", "Bob Player") }, new[] { Friend("friend-3", "Cid Newcomer") });
				string screen = game.Play("click FacebookGiftsButton\nwait 2\nclick AcceptAllButton\nwait 2\nscreen\nclick SendButton\nwait 1\nscreen\nclick InviteTabButton\nwait 1\nscreen\nclick FriendSendButton\nwait 1\nscreen\n");

				string[] screens = screen.Split(new[] { "scene LobbyLoader" }, StringSplitOptions.None);
				Assert.Contains("FriendName \"Ann Player\"", screens[1]);
				Assert.Contains("FriendName \"Bob Player\"", screens[1]);
				Assert.Contains("ButtonText \"SEND GIFT\"", screens[1]);
				Assert.Contains("sent to friend-1, friend-2: Gift free credits to your friends", game.Log);
				Assert.Contains("MessageText \"Gifts sent to 2 friends\"", screens[2]);
				Assert.DoesNotContain("Ann Player", screens[2]);
				Assert.Contains("FriendName \"Cid Newcomer\"", screens[3]);
				Assert.Contains("ButtonText \"SEND INVITE\"", screens[3]);
				Assert.Contains("sent to friend-3: Come play Multispin Slots with me", game.Log);
				Assert.Contains("MessageText \"Invites sent to 1 friend\"", screens[4]);
			}
		}

		/// <summary>A data folder holding the player of a first start.</summary>
		static string StartedPlayer()
		{
			using (InProcess game = new InProcess())
			{
				game.Play("wait 3\n");
				return game.DataFolder;
			}
		}

		static FBUser Friend(string id, string name)
		{
			return new FBUser { Id = id, Name = name, FirstName = name.Split(' ')[0], ImageUrl = "https://graph.facebook.com/" + id + "/picture", Friends = new List<FBUser>() };
		}

		/// <summary>The friends Facebook answers for the local player: those who play the game and those who don't.</summary>
		static void GiveFriends(FBUser[] playing, FBUser[] notPlaying)
		{
			FacebookManager manager = FacebookManager.Instance;
			// LocalUser is null until Facebook has answered. In that case a user is built from the
			// token's id.
			FBUser me = manager.LocalUser ?? new FBUser { Id = AccessToken.CurrentAccessToken.UserId, Name = "Local Player" };
			me.Friends = playing.Concat(notPlaying).ToList();
			Set(manager, "LocalUser", me);
			Set(manager, "AppFriends", playing.ToList());
			Set(manager, "NonAppFriends", notPlaying.ToList());
		}

		static void Set(object owner, string property, object value)
		{
			// The property must exist on the owner's type. Its setter may be non-public.
			owner.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(owner, value);
		}
	}

	/// <summary>
	/// A game run in this process by the player (Program.Start and Program.Run), so that a test can do what the
	/// player's commands can't: type text, be a friend on Facebook, have the store pay. Each starts clean, as a new
	/// start of the app on a new device: its own data folder, a reset player loop and no player held from the last one.
	/// </summary>
	public sealed class InProcess : IDisposable
	{
		public const string Collection = "In-process games";

		readonly TextWriter stderr;
		readonly StringWriter log = new StringWriter();

		public InProcess(string dataFolder = null)
		{
			// Each game gets a new temp folder unless one is given, so a device's save can be
			// started again.
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "multispin-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataFolder);
			Environment.SetEnvironmentVariable("MULTISPIN_DATA", DataFolder);
			// These addresses point into the data folder, where this class creates nothing, so no
			// content or REST server is reached.
			Environment.SetEnvironmentVariable("MULTISPIN_CONTENT_BASE", new Uri(Path.Combine(DataFolder, "no-content-server")).AbsoluteUri);
			Environment.SetEnvironmentVariable("MULTISPIN_REST_BASE", new Uri(Path.Combine(DataFolder, "no-rest-server")).AbsoluteUri);
			stderr = Console.Error;
			// The synchronized wrapper serializes every write into the log.
			Console.SetError(TextWriter.Synchronized(log));
			// The state is reset before Program.Start, so the start sees nothing left from the
			// last game.
			PlayerLoop.Reset();
			ForgetTheLastGame();
			Program.Start();
		}

		public string DataFolder { get; private set; }

		/// <summary>The game's log so far.</summary>
		public string Log
		{
			get { return log.ToString(); }
		}

		/// <summary>Runs the commands (one a line) and returns the screen they printed; the game goes on.</summary>
		public string Play(string commands)
		{
			StringWriter screen = new StringWriter();
			// False keeps the game running when this input ends. Only Dispose passes true.
			Program.Run(new StringReader(commands), screen, false);
			return screen.ToString();
		}

		/// <summary>Quits the game, as the end of input does.</summary>
		public void Dispose()
		{
			try
			{
				Program.Run(new StringReader(""), TextWriter.Null, true);
			}
			finally
			{
				// Restoring in finally means a failing quit still leaves the next game a clean
				// start.
				Console.SetError(stderr);
				PlayerLoop.Reset();
				ForgetTheLastGame();
			}
		}

		/// <summary>
		/// A new start of the app: the game holds no player, no remote config and nothing heard from Facebook (else the last
		/// game's player would be saved over this one's at the start), and nobody is logged in to Facebook on this device yet.
		/// </summary>
		static void ForgetTheLastGame()
		{
			typeof(PreLobbyLogic).GetField("remoteConfig", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(UserManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(FacebookManager).GetField("mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			typeof(AccessToken).GetProperty("CurrentAccessToken").SetValue(null, null);
		}
	}
}
