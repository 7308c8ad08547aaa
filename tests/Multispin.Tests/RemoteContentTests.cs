/*
 * Covers remote configs, machine downloads, ad and session logging, push rewards, user mods and
 * player saves by pointing a Game's settings at a folder beside its data folder or at an HTTP
 * server on this machine. Helpers copy the shipped Bundles.bytes and Config.txt with their version
 * raised to 100 and write edited copies where the game looks. CuttingContentServer answers raw TCP
 * with cut-off bundle bodies. BelveTecServer keeps users in a dictionary under a lock that its
 * listener loop shares with the test's SavedPlayer and SavePlayer calls. The in-process tests call
 * RemoteConfig, ServerTime and RPUser directly and restore the static state they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BelveTec;
using System.Xml.Linq;
using Xunit;

namespace Multispin.Tests
{
	public class RemoteContentTests
	{
		/// <summary>
		/// This is the path under the content base where the config, the bundle file and the
		/// per-platform machine files are written for the game to fetch.
		/// </summary>
		const string ContentFolder = "Multispin/Content/1.12.0/";

		[Fact]
		public void StartLoadsNewerConfigsFromTheContentServerElseFromDiskElseShipped()
		{
			Game game = new Game();
			string server = ContentServer(game);
			XDocument bundles = ShippedBundles();
			// only the shipped machines, rearranged: adopted with no lobby card images on the server
			bundles.Root.Element("LobbyLayouts").ReplaceWith(XElement.Parse("<LobbyLayouts><Page><Row>WildWest,FruitFrenzy,TripleSevens,SimpleSevens</Row><Row>WildWest,FruitFrenzy,TripleSevens,SimpleSevens</Row></Page></LobbyLayouts>"));
			Write(server, ContentFolder + "Bundles.bytes", bundles.ToString());
			Write(server, ContentFolder + "Config.txt", NewerConfig());

			// The content folder's path becomes a file URI, which serves as the content base.
			game.Settings["MULTISPIN_CONTENT_BASE"] = new Uri(server).AbsoluteUri;
			game.Play("wait 3\nquit\n");
			Assert.Contains("Remote config 100 loaded from Web", game.Log);
			Assert.Contains("Bundle file loaded from Net", game.Log);

			// A second Game on the same data folder has to load the configs that the first run
			// stored there.
			game = new Game(game.DataFolder);
			string disk = game.Play("wait 3\nscreen\n");
			Assert.Contains("Remote config 100 loaded from Disk", game.Log);
			Assert.Contains("WildWest [button]", disk);
			Assert.DoesNotContain("ClassicSevens [button]", disk);

			// With both stored files deleted, only the shipped files are left to load, so the
			// original machines come back.
			File.Delete(Path.Combine(game.DataFolder, "Config.txt"));
			File.Delete(Path.Combine(game.DataFolder, "Bundles.bytes"));
			string shipped = game.Play("wait 3\nscreen\n");
			Assert.Contains("loaded from App", game.Log);
			Assert.Contains("ClassicSevens [button]", shipped);
		}

		[Fact]
		public void RemoteMachineCardDownloadsTheMachineThenOpensIt()
		{
			Game game = new Game();
			string server = ContentServer(game);
			XDocument bundles = ShippedBundles();
			XElement remote = bundles.Descendants("Bundle").First(b => (string)b.Attribute("Name") == "SimpleSevens");
			remote.SetAttributeValue("LoadType", "Remote");
			// The fake bundle is a UnityFS header followed by 6 MiB (6 << 20) of dashes, which is
			// large enough for the half-second dump to show a partial progress bar.
			Write(server, ContentFolder + "Android/" + (string)remote.Attribute("FileName"), "UnityFS" + new string('-', 6 << 20));
			Write(game.DataFolder, "Bundles.bytes", bundles.ToString());
			game.Settings["MULTISPIN_CONTENT_BASE"] = new Uri(server).AbsoluteUri;

			string screen = game.Play("wait 3\nclick NextPageButton\nwait 1\nscreen\nclick SimpleSevens\nwait 0.5\nscreen\nwait 4\nscreen\n");
			Assert.Matches("SimpleSevens \\[button\\]\n +RemoteDownloadIcon <lobby_card_download>", screen);
			// This takes the percentage shown on the progress bar, which must lie strictly between
			// 0 and 100.
			int percent = int.Parse(Regex.Match(screen, "DownloadProgressBar <lobby_card_progress> \\{([0-9]+)%\\}").Groups[1].Value);
			Assert.InRange(percent, 1, 99);
			Assert.Contains("Downloaded machine SimpleSevens from " + new Uri(server).AbsoluteUri, game.Log);
			Assert.StartsWith("scene SimpleSlot", screen.Substring(screen.LastIndexOf("scene ")));
		}

		[Fact]
		public void RemoteMachineCardClickedDuringAFailingDownloadLoadsItThenOpensAndALaterClickTriesAgain()
		{
			using (CuttingContentServer server = new CuttingContentServer())
			{
				Game game = new Game();
				XDocument bundles = ShippedBundles();
				bundles.Descendants("Bundle").First(b => (string)b.Attribute("Name") == "SimpleSevens").SetAttributeValue("LoadType", "Remote");
				Write(game.DataFolder, "Bundles.bytes", bundles.ToString());
				game.Settings["MULTISPIN_CONTENT_BASE"] = server.Url;

				// The first click lands during the cut download, and 7 s later the machine scene
				// is dumped; after a return to the lobby, a second click must show the progress
				// bar again.
				string screen = game.Play("wait 2\nclick NextPageButton\nwait 1\nclick SimpleSevens\nwait 0.5\nscreen\nwait 7\nscreen\nclick LobbyButton\nwait 3\nclick NextPageButton\nwait 1\nclick SimpleSevens\nwait 0.5\nscreen\n");
				// Index 0 is whatever comes before the first dump, so screens[1] is the first
				// dump.
				string[] screens = screen.Split("scene ");
				Assert.Matches("DownloadProgressBar <lobby_card_progress> \\{[1-9][0-9]?%\\}", screens[1]);
				Assert.Contains("Could not preload machine SimpleSevens: The response ended prematurely", game.Log);
				Assert.StartsWith("SimpleSlot", screens[2]);
				Assert.Contains("DownloadProgressBar <lobby_card_progress>", screens[3]);
				// Two "SimpleSevens Remote" log lines are expected, one for each of the two
				// clicks.
				Assert.Equal(2, Regex.Matches(game.Log, "SimpleSevens Remote").Count);
			}
		}

		[Fact]
		public void WatchToEarnShowsNoVideoAndTheAdHooksFireWithoutAnAd()
		{
			Game game = new Game();
			XDocument bundles = ShippedBundles();
			// AddFirst puts the watch-to-earn banner at the front of the carousel.
			bundles.Root.Element("LobbyCarousel").AddFirst(XElement.Parse("<CarouselItem CarouselPrefab=\"WatchToEarnBanner\" CarouselType=\"WatchToEarn\" />"));
			Write(game.DataFolder, "Bundles.bytes", bundles.ToString());
			// The written config turns on the WatchToEarn3 and LobbyCarousel experiments.
			Write(game.DataFolder, "Config.txt", NewerConfig("WatchToEarn3", "LobbyCarousel"));

			string screen = game.Play("wait 3\nscreen\nclick NextPageButton\nwait 1\nclick SimpleSevens\nwait 3\nclick WatchToEarnButton\nwait 1\nscreen\nclick OkButton\nwait 1\nscreen\n");
			// The lobby part is everything before the simple machine's scene.
			string lobby = screen.Substring(0, screen.IndexOf("scene SimpleSlot"));
			Assert.Contains("MachineBanner(Clone) [button]", lobby);
			Assert.DoesNotContain("WatchToEarnBanner", lobby);
			// The three log lines must appear in this order: the request, the failed load, then
			// the no-video notice.
			Assert.Matches("AppLovin: rewarded video requested\n.*AppLovin event: LOADREWARDEDFAILED\n.*IncentAdManager: no rewarded video available", game.Log);
			Assert.Contains("no interstitial available for placement session_start", game.Log);
			Assert.Contains("MessageText \"No videos are available right now.", screen.Substring(lobby.Length));
		}

		[Fact]
		public void StartsAndLeavingAreLoggedAsSessionsWithTheHeartbeatOfTheLastOne()
		{
			// ClassicSevens' reels all stop with TripleBar on the top row: each spin at the level's top bet of 50 wins 1,000, the second reaches level 2.
			Game game = BonusGameTests.Rigged("ClassicSevens", resources => File.WriteAllText(Path.Combine(resources, "ClassicSevens.xml"),
				File.ReadAllText(Path.Combine(resources, "ClassicSevens.xml")).Replace("\"BonusRound\" Weights=\"1\"", "\"TripleBar,Blank,Blank\" Weights=\"1,0,0\"")));
			game.Play("wait 8\nclick CollectButton\nwait 6\nclick ClassicSevens\nwait 2\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\nclick BetMaxButton\n"
				+ "click SpinButton\nwait 8\nclick SpinButton\nwait 6\nclick CollectButton\nwait 2\nquit\n");
			Assert.Matches("event startSessionPlayerInfo \\{level=1, UserID=\\w+, .*totalCredits=2000,", game.Log);
			Assert.Contains("Amplitude: session ended", game.Log);

			// VIP points bought in the last session are told once, at the next
			SocialTests.EditSave(game.DataFolder, user => { user["Stats"]["LastPossibleSessionEnd"] = "2020-01-01T00:00:00Z"; user["Stats"]["VIPPointInflow"]["purchase"] = 100.0; });
			game.Play("wait 3\nquit\n");
			Assert.Matches("event economyCreditInflow \\{source=dailyStreak, sum=500\\}", game.Log);
			Assert.Matches("event economyCreditInflow \\{source=levelUp, sum=\\d+\\}", game.Log);
			// flows sums the sum= values of every economyCredit event of one kind, so inflow minus
			// outflow must equal the level-2 start's credits minus the first start's 2,000.
			Func<string, double> flows = name => Regex.Matches(game.Log, "event economyCredit" + name + " \\{.*sum=(\\d+)\\}").Sum(m => double.Parse(m.Groups[1].Value));
			double credits = double.Parse(Regex.Match(game.Log, "event startSessionPlayerInfo \\{level=2, .*totalCredits=(\\d+),").Groups[1].Value);
			Assert.Equal(credits - 2000, flows("Inflow") - flows("Outflow"));
			Assert.Contains("event economyVIPPointInflow {source=purchase, sum=100}", game.Log);

			// This time only the session end is reset, so a session starts but the VIP inflow
			// already reported is not logged again.
			SocialTests.EditSave(game.DataFolder, user => user["Stats"]["LastPossibleSessionEnd"] = "2020-01-01T00:00:00Z");
			game.Play("wait 3\nquit\n");
			Assert.Contains("event startSessionPlayerInfo", game.Log);
			Assert.DoesNotContain("economyVIPPointInflow", game.Log);
		}

		[Fact]
		public void PushRewardIsCollectedOnce()
		{
			Game game = new Game();
			// The push file holds one active campaign that grants 1000 Credits.
			Write(game.DataFolder, "push.json", "[ { \"objectId\": \"spring\", \"isActive\": true, \"rewardType\": \"Credits\", \"rewardAmount\": 1000, \"startsAt\": \"2020-01-01T00:00:00Z\", \"expiresAt\": \"2099-01-01T00:00:00Z\" } ]");
			game.Settings["MULTISPIN_PUSH_CAMPAIGNS"] = Path.Combine(game.DataFolder, "push.json");

			string first = game.Play("wait 3\nscreen\nquit\n");
			Assert.Contains("Collected 1000 Credits from push data: spring", game.Log);
			// The 2,000 a new player starts with plus the 1,000 push reward gives 3,000.
			Assert.Contains("CreditText \"3,000\"", first);

			// The second run finds the same campaign but collects nothing, so the credits stay at
			// 3,000.
			string second = game.Play("wait 3\nscreen\nquit\n");
			Assert.DoesNotContain("from push data", game.Log);
			Assert.Contains("CreditText \"3,000\"", second);
		}

		[Fact]
		public void BelveTecServerSavesAndLoadsAFacebookPlayer()
		{
			using (BelveTecServer server = new BelveTecServer())
			{
				Game game = new Game();
				game.Settings["MULTISPIN_REST_BASE"] = server.Url;
				game.Play("wait 8\nclick CollectButton\nwait 6\nclick SaleCloseButton\nwait 1\nclick FacebookLoginButton\nwait 1\nclick FBLoginButton\nwait 3\nquit\n");
				// The server's saved record is looked up by the login id that the game sent.
				string saved = server.SavedPlayer("local-player");
				Assert.Contains("\"IsFBUser\":true", saved);
				Assert.Contains("\"Exp\":0.0", saved);

				// The stored save is rewritten with 2,500 Exp, which the next start must load from
				// the server and show as level 7.
				server.SavePlayer("local-player", saved.Replace("\"Exp\":0.0", "\"Exp\":2500.0"));
				string screen = game.Play("wait 10\nscreen\nquit\n");
				Assert.Contains("Got a user back from (rocket)parse", game.Log);
				Assert.Matches("LevelView\n +LevelText \"Level 7\"", screen);
			}
		}

		[Fact]
		public void UserModFromTheServerIsAppliedOnceToldAndTheLobbyReloads()
		{
			Game game = new Game();
			string server = ContentServer(game);
			// The user id in the path is the lower-case hex SHA-1 of the UTF-8 bytes of the
			// machine name.
			string userId = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
			Write(server, "Multispin/Users/" + userId + "/UserMod.bytes", "<UserMod Version=\"7\" Message=\"We made it right: 10,000 credits!\"><Delta Name=\"Credits\" Count=\"10000\" /></UserMod>");
			game.Settings["MULTISPIN_CONTENT_BASE"] = new Uri(server).AbsoluteUri;

			// a machine opened from the lobby under the message plays and goes back to the lobby
			string screen = game.Play("wait 8\nclick CollectButton\nwait 6\nscreen\nclick ClassicSevens\nwait 2\nclick PlayButton\nwait 1\nclick OkButton\nwait 1\nclick LobbyButton\nwait 3\nscreen\n");
			// The click log line splits the output: the message shows before it and the reloaded
			// lobby after it.
			int reload = screen.IndexOf("clicked LobbyButton");
			Assert.Matches("UserModNotif\\(Clone\\)\n(.*\n)*? +Text \"We made it right: 10,000 credits!\"", screen.Substring(0, reload));
			string reloaded = screen.Substring(reload);
			// The line after the click line must begin the reloaded lobby scene.
			Assert.StartsWith("scene LobbyLoader", reloaded.Substring(reloaded.IndexOf('\n') + 1));
			Assert.DoesNotContain("UserModNotif", reloaded);
			// The starting 2,500 plus the mod's 10,000 gives 12,500.
			Assert.Contains("CreditText \"12,500\"", reloaded);
			// The mod is applied once but found on both lobby loads, which is why there is one
			// update event and two found events.
			Assert.Single(Regex.Matches(game.Log, "event UserModUpdate "));
			Assert.Equal(2, Regex.Matches(game.Log, "event UserMod_Found ").Count);
		}

		static string ContentServer(Game game)
		{
			// Each Game gets its own content folder beside its data folder, named after it.
			return game.DataFolder + "-content";
		}

		static void Write(string folder, string path, string text)
		{
			string file = Path.Combine(folder, path);
			// Missing parent folders are created first, since a path may contain subfolders such
			// as the platform folder.
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, text);
		}

		/// <summary>The shipped bundle config, as a newer version.</summary>
		static XDocument ShippedBundles()
		{
			XDocument bundles = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "Bundles.bytes"));
			// The root Version is set to 100 whatever the shipped value is.
			bundles.Root.SetAttributeValue("Version", 100);
			return bundles;
		}

		/// <summary>The shipped remote config, as a newer version with these experiments on.</summary>
		static string NewerConfig(params string[] experiments)
		{
			JsonObject config = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config.txt"))).AsObject();
			config["FileVersion"] = 100;
			foreach (string experiment in experiments)
			{
				// Each named experiment is added as Fixed with value 1.
				config["Experiments"].AsArray().Add(new JsonObject { { "Name", experiment }, { "Type", "Fixed" }, { "Value", 1 } });
			}
			return config.ToJsonString();
		}

		/// <summary>A content server on this machine that has nothing but machine bundles, and cuts each of those off after 4 MB of 5.</summary>
		sealed class CuttingContentServer : IDisposable
		{
			/// <summary>
			/// Port 0 lets the system pick a free port, which the constructor reads back after
			/// Start.
			/// </summary>
			readonly TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);

			public string Url { get; private set; }

			public CuttingContentServer()
			{
				tcp.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port;
				// Serve runs in the background until Dispose stops the listener; the accept call
				// then throws, and the loop returns.
				Task.Run(Serve);
			}

			async Task Serve()
			{
				while (true)
				{
					TcpClient call;
					try
					{
						call = await tcp.AcceptTcpClientAsync();
					}
					catch (Exception)
					{
						return;
					}
					// Each connection is answered on its own task, so one long body does not hold
					// up the next request.
					_ = Task.Run(() => Answer(call));
				}
			}

			static void Answer(TcpClient call)
			{
				using (call)
				using (NetworkStream stream = call.GetStream())
				{
					StreamReader reader = new StreamReader(stream);
					// The request line reads as method, path and version, so the second word is
					// the path; only paths ending in .unity3d are treated as bundles.
					bool bundle = reader.ReadLine().Split(' ')[1].EndsWith(".unity3d");
					// The header lines are read up to the blank line that ends them and then
					// ignored.
					while (reader.ReadLine() != "")
					{
					}
					// The header promises 5 MiB (5 << 20 = 5,242,880 bytes), but only 4 MiB of
					// zeros follow before the connection closes, so the client sees the response
					// end early. Every other path gets an empty 404.
					byte[] head = Encoding.ASCII.GetBytes(bundle ? "HTTP/1.1 200 OK\r\nContent-Length: " + (5 << 20) + "\r\nConnection: close\r\n\r\n" : "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
					stream.Write(head, 0, head.Length);
					if (bundle)
					{
						stream.Write(new byte[4 << 20], 0, 4 << 20);
					}
				}
			}

			public void Dispose()
			{
				tcp.Stop();
			}
		}

		/// <summary>The game's Parse REST server on this machine: Facebook log-ins and user saves, kept in memory.</summary>
		internal sealed class BelveTecServer : IDisposable
		{
			readonly HttpListener http = new HttpListener();
			/// <summary>
			/// Each entry is a user record keyed by its login id, which is also its objectId; it is
			/// locked wherever it is read or written.
			/// </summary>
			readonly Dictionary<string, JsonObject> users = new Dictionary<string, JsonObject>();

			public string Url { get; private set; }

			public BelveTecServer()
			{
				// The probe borrows a free port and frees it again, so that the HttpListener can
				// bind that port under the /parse prefix.
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/parse";
				probe.Stop();
				http.Prefixes.Add(Url + "/");
				http.Start();
				Task.Run(Serve);
			}

			public string SavedPlayer(string facebookId)
			{
				lock (users)
				{
					return (string)users[facebookId]["json"];
				}
			}

			public void SavePlayer(string facebookId, string json)
			{
				lock (users)
				{
					users[facebookId]["json"] = json;
				}
			}

			async Task Serve()
			{
				while (http.IsListening)
				{
					HttpListenerContext call;
					try
					{
						call = await http.GetContextAsync();
					}
					catch (Exception)
					{
						return;
					}
					// Every request body is parsed as a JSON object before its path is looked at.
					JsonObject body = JsonNode.Parse(new StreamReader(call.Request.InputStream).ReadToEnd()).AsObject();
					JsonObject reply;
					lock (users)
					{
						string path = call.Request.Url.AbsolutePath;
						// A /users call is a login: the record is created on the first login of an
						// id, and the reply is a deep clone, so that adding sessionToken does not
						// change the stored record.
						if (path.EndsWith("/users"))
						{
							string facebookId = (string)body["authData"]["facebook"]["id"];
							if (!users.ContainsKey(facebookId))
							{
								users[facebookId] = new JsonObject { { "objectId", facebookId } };
							}
							reply = (JsonObject)users[facebookId].DeepClone();
							reply["sessionToken"] = "session-" + facebookId;
						}
						else
						{
							// Any other path is an update of the user whose objectId is the last
							// path segment. Every field except _method is copied in as a deep
							// clone, since a JsonNode cannot belong to two parents.
							JsonObject user = users[path.Substring(path.LastIndexOf('/') + 1)];
							foreach (KeyValuePair<string, JsonNode> field in body.Where(f => f.Key != "_method"))
							{
								user[field.Key] = field.Value.DeepClone();
							}
							// The reply's updatedAt uses the round-trip "o" format.
							reply = new JsonObject { { "updatedAt", DateTime.UtcNow.ToString("o") } };
						}
					}
					byte[] answer = Encoding.UTF8.GetBytes(reply.ToJsonString());
					call.Response.ContentType = "application/json";
					try
					{
						call.Response.OutputStream.Write(answer, 0, answer.Length);
						call.Response.Close();
					}
					catch (HttpListenerException)
					{
						// the player quit before the answer to a save it sent as it closed: the next start is answered all the same
					}
				}
			}

			public void Dispose()
			{
				http.Close();
			}
		}
	}

	/// <summary>The remote config's, the time server's and the BelveTec user's own rules, called in this process.</summary>
	[Collection(InProcess.Collection)]
	public class RemoteContentInProcessTests
	{
		[Fact]
		public void ExperimentWithoutASaltIsSaltedWithItsName()
		{
			RemoteConfig config = new RemoteConfig();
			config.PopulateConfigData(new Dictionary<string, object> { { "Experiments", new List<object> { new Dictionary<string, object> { { "Name", "Hype" }, { "Type", "Split" }, { "Value", 2L } } } } });
			// A Split experiment given without a Salt takes its Name as the salt.
			Assert.Equal("Hype", config.ExperimentOverrides[0].Salt);
		}

		[Fact]
		public void ServerTimeAnswersWhenNoTimeServerCanBeReached()
		{
			// a time server whose name no lookup finds, as on a device that is offline
			FieldInfo servers = typeof(ServerTime).GetField("Servers", BindingFlags.Static | BindingFlags.NonPublic);
			object shipped = servers.GetValue(null);
			// The reserved .invalid domain never resolves, so no time server can be reached.
			servers.SetValue(null, new[] { "time-server.invalid" });
			try
			{
				using (ManualResetEventSlim answered = new ManualResetEventSlim())
				{
					ServerTime.Get(time => answered.Set());
					// The test waits up to 30 s for the callback to be called at all.
					Assert.True(answered.Wait(TimeSpan.FromSeconds(30)));
				}
			}
			finally
			{
				servers.SetValue(null, shipped);
			}
		}

		[Fact]
		public void BelveTecUserSavesAFieldSetAgainWhileItsLastSaveWasOnItsWay()
		{
			using (RemoteContentTests.BelveTecServer server = new RemoteContentTests.BelveTecServer())
			using (InProcess game = new InProcess())
			{
				// BaseURL is static, so it is cleared in the finally block together with
				// CurrentUser.
				RPRequest.BaseURL = server.Url;
				try
				{
					RPUser user = null;
					// The login only runs inside the coroutine, so it needs the following Play to
					// progress; the callback keeps the logged-in user.
					UnityRunner.Instance.StartCoroutine(RPUser.LoginViaFacebook("player-1", "token-1", DateTime.UtcNow.AddDays(1), (request, loggedIn) => user = loggedIn));
					game.Play("wait 1\n");
					// The field is set to "first", a save is started, and the field is set to
					// "second" before that save has had time to finish; the later save must still
					// deliver "second".
					user["json"] = "first";
					UnityRunner.Instance.StartCoroutine(user.Save(null));
					user["json"] = "second";
					game.Play("wait 1\n");
					UnityRunner.Instance.StartCoroutine(user.Save(null));
					game.Play("wait 1\n");
					Assert.Equal("second", server.SavedPlayer("player-1"));
				}
				finally
				{
					// the next game's start meets neither this server nor the user logged in to it
					RPRequest.BaseURL = null;
					typeof(RPUser).GetProperty("CurrentUser").SetValue(null, null);
				}
			}
		}
	}
}
