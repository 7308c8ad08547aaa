// Starts the game as the player does, in its own process and data folder, and feeds it commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Each game runs in its own process and data folder, in step with the wall clock: they can run side by side.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerClass, MaxParallelThreads = 2)]

namespace Multispin.Tests
{
	public sealed class Game
	{
		/// <summary>A reel on which a spin pays 0, 1 or 5 times the bet at random: no bonus game and no big win to hold the next spin.</summary>
		public const string SmallWinsReel = "<Reel Symbols=\"Cherry,Blank,Blank\" Weights=\"1,1,1\" />";

		public string DataFolder { get; private set; }

		/// <summary>Settings (environment variables) the player starts with; the servers are missing folders unless set.</summary>
		public Dictionary<string, string> Settings { get; private set; }

		/// <summary>The game's log (standard error) of the last Play.</summary>
		public string Log { get; private set; }

		/// <summary>The folder the player runs from (player.dll and the Resources it reads); the test's own output unless set.</summary>
		public string PlayerFolder { get; set; }

		public Game(string dataFolder = null)
		{
			// Each game gets a fresh folder unless one is given, so games running side by side
			// share no save.
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "multispin-test-" + Guid.NewGuid().ToString("N"));
			PlayerFolder = AppContext.BaseDirectory;
			Directory.CreateDirectory(DataFolder);
			// Both servers point at folders under the data folder that are never created.
			Settings = new Dictionary<string, string>
			{
				{ "MULTISPIN_CONTENT_BASE", new Uri(Path.Combine(DataFolder, "no-content-server")).AbsoluteUri },
				{ "MULTISPIN_REST_BASE", new Uri(Path.Combine(DataFolder, "no-rest-server")).AbsoluteUri },
			};
		}

		/// <summary>
		/// A game run from a copy of the player in which every reel of the machine's config is the given reel (none: as shipped),
		/// and which the edit changes further (given the copy's Resources folder).
		/// </summary>
		public static Game Rigged(string machine, string reel, Action<string> edit = null)
		{
			// The whole test output is copied, so rigging one game leaves the shared player and
			// other tests untouched.
			string folder = Path.Combine(Path.GetTempPath(), "multispin-player-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(folder, Path.GetRelativePath(AppContext.BaseDirectory, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			string resources = Path.Combine(folder, "Resources");
			string config = Path.Combine(resources, machine + ".xml");
			// Without a reel, or with no config for the machine, the config stays as shipped.
			if (reel != null && File.Exists(config))
			{
				// Only reels with a Weights attribute match.
				File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "<Reel Symbols=\"[^\"]*\"\\s+Weights=\"[^\"]*\" />", reel));
			}
			if (edit != null)
			{
				edit(resources);
			}
			Game game = new Game();
			game.PlayerFolder = folder;
			return game;
		}

		/// <summary>Starts the player, runs the commands (one a line) to the end of input and returns the screen it printed.</summary>
		public string Play(string commands)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(PlayerFolder, "player.dll") + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			start.Environment["MULTISPIN_DATA"] = DataFolder;
			foreach (KeyValuePair<string, string> setting in Settings)
			{
				start.Environment[setting.Key] = setting.Value;
			}
			StringBuilder log = new StringBuilder();
			using (Process player = Process.Start(start))
			{
				// Error lines arrive on another thread; the lock keeps appends apart from the
				// final read.
				player.ErrorDataReceived += (sender, e) => { lock (log) { log.AppendLine(e.Data); } };
				player.BeginErrorReadLine();
				// Carriage returns are dropped, so every command ends at a bare newline.
				player.StandardInput.Write(commands.Replace("\r", ""));
				// Closing input marks its end, which is where the commands stop.
				player.StandardInput.Close();
				// Output is read to its end before waiting, so a full output pipe cannot stall the
				// player.
				string screen = player.StandardOutput.ReadToEnd();
				// 300000 ms is five minutes.
				Assert.True(player.WaitForExit(300000), "the player did not exit");
				// The untimed wait also lets the last error lines reach the handler before Log is
				// taken.
				player.WaitForExit();
				lock (log)
				{
					Log = log.ToString();
				}
				return screen;
			}
		}
	}
}
