// Starts the game as the player does, in its own process and data folder, and feeds it commands.
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Multispin.Tests
{
	public sealed class Game
	{
		public string DataFolder { get; private set; }

		public Game(string dataFolder = null)
		{
			DataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "multispin-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(DataFolder);
		}

		/// <summary>Starts the player, runs the commands (one a line) to the end of input and returns the screen it printed.</summary>
		public string Play(string commands)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "player.dll") + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			start.Environment["MULTISPIN_DATA"] = DataFolder;
			using (Process player = Process.Start(start))
			{
				player.ErrorDataReceived += (sender, e) => { };
				player.BeginErrorReadLine();
				player.StandardInput.Write(commands.Replace("\r", ""));
				player.StandardInput.Close();
				string screen = player.StandardOutput.ReadToEnd();
				Assert.True(player.WaitForExit(300000), "the player did not exit");
				return screen;
			}
		}
	}
}
